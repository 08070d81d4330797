// The front host's part, and no more (see README.md).
using System.Globalization;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DatecsCashRegisterPlugin;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

// Stands in for the front host: it keeps orders in memory and receives the factory that the
// plug-in registers.
var host = new Host();
// Both must be set before the plug-in and register are built, because the plug-in's constructor
// registers through PluginContext.Operations and the register reads PluginContext.Log when it is
// created.
PluginContext.Log = new ConsoleLog();
PluginContext.Operations = host;
// Only the constructor's side effect is needed: it calls RegisterCashRegisterFactory, which fills
// host.Factory.
new DatecsFrontPlugin();
// The first argument is the path of a JSON file with the register's settings, and every later
// argument is a step.
var register = host.Factory.Create(new Guid("3530f0d0-0000-4000-8000-000000000001"), Read<DatecsCashRegisterSettings>(args[0]));
// Without Start, every cheque or data step fails the register's started check.
register.Start();

var chooser = new ConsoleChooser(Console.In);
// The last cheque step's task and its fresh context are kept so that a later verify step checks
// that cheque; a verify before any cheque passes a null task.
ChequeTask cheque = null;
var context = new OperationContext();
foreach (var step in args.Skip(1))
{
    string name = step.Split(':')[0], value = step.Substring(name.Length).TrimStart(':');
    try
    {
        // The order step adds the order to the host so the plug-in can find it by Id, and prints
        // that Id.
        object result = name switch
        {
            "open" => register.DoOpenSession(new OpenSessionTask(), null, chooser),
            "payin" => register.DoPayIn(new PayInTask { Sum = decimal.Parse(value, CultureInfo.InvariantCulture) }, null, chooser),
            "order" => host.Add(Read<Order>(value)).Id,
            "cheque" => register.DoCheque(cheque = Read<ChequeTask>(value), chooser, context = new OperationContext()),
            "verify" => register.IsChequeOperationSuccessful(cheque, context),
            "data" => register.GetCashRegisterData(),
            _ => throw new ArgumentException("Unknown step")
        };
        // Results print as JSON, for example a Guid for order or true/false for verify.
        Console.WriteLine($"{step}: {JsonConvert.SerializeObject(result)}");
    }
    catch (Exception e)
    {
        // A failing step is reported and the run goes on with the next step.
        Console.WriteLine($"{step} failed: {e.Message}");
    }
}

static T Read<T>(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path));

/// <summary>
/// Debug lines go to standard error, and errors and info lines go to standard output next to the
/// step results.
/// </summary>
public class ConsoleLog : ILog
{
    public void Debug(string message) => Console.Error.WriteLine(message);
    public void Error(string message) => Console.WriteLine("ERROR " + message);
    public void InfoFormat(string format, params object[] args) => Console.WriteLine(format, args);
}

public class Host : IOperationService
{
    private readonly Dictionary<Guid, Order> _orders = new();
    public ICashRegisterFactory Factory { get; private set; }
    /// <summary>
    /// An order whose Id is already held replaces the older one.
    /// </summary>
    public Order Add(Order order) => _orders[order.Id] = order;
    /// <summary>
    /// An unknown id gives null.
    /// </summary>
    public Order TryGetOrderById(Guid orderId) => _orders.GetValueOrDefault(orderId);
    public void RegisterCashRegisterFactory(ICashRegisterFactory factory) => Factory = factory;
}

public class ConsoleChooser(TextReader input) : IViewManager
{
    public int ShowChooser(string title, IReadOnlyList<string> items)
    {
        Console.WriteLine(title + ": " + string.Join(", ", items.Select((item, i) => $"{i + 1} {item}")));
        // Items are shown numbered from 1, and the typed number becomes a 0-based index, so typing
        // 2 gives 1. Input that is not a number, or the end of input, gives -1. A number out of
        // range is passed on unchanged.
        return int.TryParse(input.ReadLine(), out int chosen) ? chosen - 1 : -1;
    }
}

/// <summary>
/// Holds the one string that DoCheque stores before printing, so the verify step can read it back.
/// </summary>
public class OperationContext : IOperationDataContext
{
    private string _data;
    public string GetCustomData() => _data;
    public void SetCustomData(string data) => _data = data;
}
