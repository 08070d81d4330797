/*
 * Drives the Datecs cash register plug-in the way the host does: constructing DatecsFrontPlugin
 * registers a factory with the fake host, the factory builds a register for one device id, and
 * Start must run before fiscal operations. FiscalPrinter.Paper collects everything the simulated
 * printer prints, so tests assert on the receipt text. OrderStorage, keyed by the device id, keeps
 * what a sale stored so that a later refund can find it. PluginContext and Settings.Default are
 * static, so the constructor resets them for every test.
 */
using FP3530;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.DatecsCashRegisterPlugin;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Properties;
using Resto.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Resto.Front.Api.DatecsCashRegisterPlugin.Storages;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Xunit;

public class CashRegisterTests
{
    /// <summary>
    /// Acts as the host's operation service: it keeps the factory the plug-in registers and serves
    /// the orders added with Add.
    /// </summary>
    readonly Host _host = new();
    readonly StringWriter _paper = new();
    readonly DatecsCashRegisterSettings _settings = new();
    readonly Guid _deviceId = Guid.NewGuid();
    readonly OperationContext _context = new();

    public CashRegisterTests()
    {
        // Each test gets its own writer, so Paper holds only that test's printout.
        FiscalPrinter.Paper = _paper;
        PluginContext.Log = new ConsoleLog();
        PluginContext.Operations = _host;
        // The invoice test sets this static setting to true, so it is reset here to keep it from
        // reaching later tests.
        Settings.Default.FiscalInvoices = false;
    }

    string Paper => _paper.ToString();

    // As the host joins the plug-in: the plug-in class, its factory, Start().
    ICashRegister Start(bool start = true)
    {
        // The instance is discarded; it is created only so that it registers its factory with
        // _host, which the next line reads.
        new DatecsFrontPlugin();
        var register = _host.Factory.Create(_deviceId, _settings);
        if (start)
            register.Start();
        return register;
    }

    /// <summary>
    /// Builds a one-line sale paid in cash for exactly its price, so the receipt balances; the
    /// default tax group is "В".
    /// </summary>
    static ChequeTask Cheque(decimal price, string taxId = "В", bool isRefund = false) => new()
    {
        OrderId = Guid.NewGuid(), IsRefund = isRefund, Sales = { new() { Name = "Soup", Price = price, Amount = 1, TaxId = taxId } },
        CashPayments = { new ChequePayment { Sum = price } }
    };

    /// <summary>
    /// The chooser reads its answer from the given string, standing in for the cashier's pick, and
    /// the result is the register's total income after the cheque.
    /// </summary>
    decimal? Do(ICashRegister register, ChequeTask task, string choice = "2")
        => register.DoCheque(task, new ConsoleChooser(new StringReader(choice)), _context).TotalIncomeSum;

    string Fails(ICashRegister register, ChequeTask task, string choice = "2")
        => Assert.Throws<PaymentActionFailedException>(() => Do(register, task, choice)).Message;

    [Fact]
    public void OpenSessionNeedsAStartedRegister()
    {
        // Opening a session before Start must throw.
        var register = Start(false);
        Assert.Throws<InvalidOperationException>(() => register.DoOpenSession(new OpenSessionTask(), null, null));
        register.Start();
        Assert.Equal(0m, register.DoOpenSession(new OpenSessionTask(), null, null).TotalIncomeSum);
    }

    [Fact]
    public void PayInGrowsTheCashSum()
    {
        Assert.Equal(150.5m, Start().DoPayIn(new PayInTask { Sum = 150.5m }, null, null).CashSum);
        Assert.Contains("CASH IN 150.50", Paper);
    }

    [Fact]
    public void RegisterDataIsReadFromTheDevice()
    {
        var register = Start();
        register.DoPayIn(new PayInTask { Sum = 10 }, null, null);
        // The first receipt is numbered "1"; after a 10 pay-in and a 5 cash sale, cash is 10 + 5 =
        // 15 and income is 5.
        Assert.Equal("1", register.DoCheque(Cheque(5), null, _context).DocumentNumber);
        var data = register.GetCashRegisterData();
        Assert.Equal((15m, 5m), (data.CashSum, data.TotalIncomeSum));
    }

    [Fact]
    public void SummarySaleIsPrintedClosedAndStored()
    {
        _settings.PrintOrderNumberSetting.Value = _settings.PrintGuestNameSetting.Value = true;
        var task = Cheque(0, "Б");
        task.Sales = [new() { Name = "Grilled trout with lemon and herbs", Price = 10, Amount = 1, DiscountSum = 1, TaxId = "Б", GuestName = "Bob" },
            new() { Name = "Tea", Price = 2, Amount = 1, IncreaseSum = 0.5m, TaxId = "А", GuestName = "Ann" }];
        (task.TableNumberLocalized, task.TextAfterCheque, task.CashPayments) = ("Table 4", ["Thank you for your visit and see you soon"], []);
        task.CardPayments.Add(new ChequePayment { Sum = 11.5m });
        // The lines work out to 2 x 1 + 0.5 = 2.50 and 10 x 1 - 1 = 9.00, which add up to the
        // 11.50 card payment. The expected printout puts Ann's tea ahead of Bob's trout, the
        // reverse of the task order, and breaks long text every 26 characters.
        Assert.Equal(11.5m, Do(Start(), task));
        // Paper is cut at "\nCHANGE", so whatever follows the total is left out of the comparison.
        Assert.Equal("""
            FISCAL RECEIPT
            UNP DT000001-0001-0000001
            Table 4
            Ann
            Tea
            А 2.00 x 1.000 0.50 = 2.50
            Bob
            Grilled trout with lemon a
            nd herbs
            Б 10.00 x 1.000 -1.00 = 9.00
            PAYMENT D 11.50
            Thank you for your visit a
            nd see you soon
            TOTAL 11.50
            """, Paper[..Paper.IndexOf("\nCHANGE")]);
        var stored = new OrderStorage(_deviceId).TryGetOrderEntityByOrderId(task.OrderId);
        Assert.Equal(("1", "DT000001-0001-0000001", false), (stored.FiscalReceiptCount, stored.UNP, stored.IsInvoice));
    }

    [Fact]
    public void DetailedSalePrintsTheOrderItemsBetweenDividers()
    {
        _settings.FullChequeSetting.Value = true;
        var task = Cheque(16);
        // The pizza has no TaxId and is expected under group Б. Its cheese modifier follows it
        // under А, and 14 + 2 matches the 16 cheque.
        _host.Add(new Order { Id = task.OrderId, Items = { new() { Name = "Pizza", Amount = 1, Price = 14, ResultSum = 14, Modifiers = { new() { Name = "Cheese", Amount = 2, Price = 1, ResultSum = 2, TaxId = "А" } } } } });
        Assert.Equal(16m, Do(Start(), task));
        Assert.Contains("-\nPizza\nБ 14.00 x 1.000 = 14.00\nCheese\nА 1.00 x 2.000 = 2.00\n---", Paper);
    }

    [Fact]
    public void RefundStornoesTheStoredSaleAndPassesTheCheck()
    {
        var register = Start();
        var task = Cheque(5);
        Do(register, task);
        task.IsRefund = true;
        // A refund of the earlier 5 sale leaves total income at 0.
        Assert.Equal(0m, Do(register, task));
        // The storno takes the next UNP and refers to the stored document 1, its UNP and today's
        // date.
        Assert.Contains($"STORNO RECEIPT R\nUNP DT000001-0001-0000002\nDOC 1 UNP DT000001-0001-0000001 {DateTime.Now:ddMMyy}", Paper);
        Assert.True(register.IsChequeOperationSuccessful(task, _context));
    }

    [Fact]
    public void ChequeCheckComparesTheTotalIncomeMoved()
    {
        var register = Start();
        var task = Cheque(5);
        Do(register, task);
        Assert.True(register.IsChequeOperationSuccessful(task, _context));
        // A fresh context passes too, so the check does not depend on data kept in _context.
        Assert.True(register.IsChequeOperationSuccessful(task, new OperationContext()));
        task.CashPayments[0].Sum = 6;
        // Income moved by 5, so a payment of 6 no longer matches.
        Assert.False(register.IsChequeOperationSuccessful(task, _context));
    }

    [Fact]
    public void UnknownTaxGroupCancelsTheReceiptUnlessFastReplacement()
    {
        var register = Start();
        // An empty tax id fails the cheque and cancels the receipt. With fast replacement on, the
        // same line prints under Б instead.
        Assert.Equal(Resource.UnknownTaxRateString, Fails(register, Cheque(5, "")));
        Assert.Contains("RECEIPT CANCELLED", Paper);
        _settings.PaymentTypeFastReplacementSetting.Value = true;
        Assert.Equal(5m, Do(register, Cheque(5, "")));
        Assert.Contains("Б 5.00 x 1.000 = 5.00", Paper);
    }

    [Fact]
    public void RefusedPaymentCancelsTheReceipt()
    {
        var task = Cheque(5);
        // The device rejects the unknown payment register, and the receipt is cancelled as the
        // last thing printed.
        task.CashPayments[0].PaymentRegisterId = "X";
        Assert.Equal("Unknown payment mode", Fails(Start(), task));
        Assert.EndsWith("RECEIPT CANCELLED\n", Paper);
    }

    [Fact]
    public void RefundFailsWithoutStoredSaleOrStornoType()
    {
        var register = Start();
        var task = Cheque(5, isRefund: true);
        // A refund with no stored sale fails first. Once a sale is stored, an empty chooser answer
        // fails with "storno type not chosen", and no storno is printed.
        Assert.Equal("Has no information in the database.", Fails(register, task));
        new OrderStorage(_deviceId).Save(new OrderEntity { OrderId = task.OrderId });
        Assert.Equal(Resource.StornoTypeNotChosenString, Fails(register, task, ""));
        Assert.DoesNotContain("STORNO", Paper);
    }

    [Fact]
    public void StoredInvoiceSaleRefundsThroughTheInvoiceStorno()
    {
        Settings.Default.FiscalInvoices = true;
        var task = Cheque(5, isRefund: true);
        // The stored sale is an invoice numbered 7, so the refund prints an invoice return that
        // names it.
        new OrderStorage(_deviceId).Save(new OrderEntity { OrderId = task.OrderId, IsInvoice = true, InvoiceNumber = 7 });
        Do(Start(), task);
        Assert.Contains("Return of goods\nINVOICE 7\n", Paper);
    }

    [Fact]
    public void PrepaymentIsSpreadOverTheLines()
    {
        var task = Cheque(20);
        task.Sales.Add(new() { Name = "Fish", Price = 50, Amount = 1, TaxId = "В" });
        (task.PrepaymentSum, task.CashPayments[0].Sum) = (30, 40);
        Assert.Equal(40m, Do(Start(), task));
        Assert.Contains("20.00 x 1.000 -20.00 = 0.00", Paper);
        Assert.Contains("50.00 x 1.000 -10.00 = 40.00", Paper);
    }
}
