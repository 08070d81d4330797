// Stand-in for the POS front host's plug-in API (Resto.Front.Api), which no registry serves:
// only the members that the plug-in calls. The host sets PluginContext and creates the IFrontPlugin.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Devices;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
    }

    public interface ILog
    {
        void Debug(string message);
        void Error(string message);
        void InfoFormat(string format, params object[] args);
    }

    public interface IOperationService
    {
        Order TryGetOrderById(Guid orderId); // null when unknown
        void RegisterCashRegisterFactory(ICashRegisterFactory factory);
    }
    public interface IFrontPlugin
    {
    }
    public interface IOperationDataContext
    {
        string GetCustomData();
        void SetCustomData(string data);
    }
}

namespace Resto.Front.Api.Data.Device
{
    public abstract class DeviceSettings
    {
    }

    public class DeviceBooleanSetting
    {
        public bool Value { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class CashRegisterResult
    {
        public decimal? CashSum { get; set; }
        public decimal? TotalIncomeSum { get; set; }
        public string DocumentNumber { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        public decimal CashPayment => CashPayments.Sum(payment => payment.Sum);
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public decimal PrepaymentSum { get; set; }
        public string TableNumberLocalized { get; set; }
        public List<string> TextAfterCheque { get; set; } = new List<string>();
    }

    public class ChequeSale
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public decimal? Sum => Price * Amount - DiscountSum + IncreaseSum;
        public decimal DiscountSum { get; set; }
        public decimal IncreaseSum { get; set; }
        public string GuestName { get; set; }
        public string TaxId { get; set; }
    }

    public class PayInTask
    {
        public decimal Sum { get; set; }
    }

    public class OpenSessionTask
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public class ChequePayment
    {
        public decimal Sum { get; set; }
        public string PaymentRegisterId { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public class Order
    {
        public Guid Id { get; set; }
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
    }

    public class OrderItem
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal IncreaseSum { get; set; }
        public string TaxId { get; set; }
        public List<OrderItem> Modifiers { get; set; } = new List<OrderItem>();
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Devices
{
    using Resto.Front.Api.Data.Device.Results;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.UI;

    public interface ICashRegister
    {
        void Start();
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager);
        CashRegisterResult GetCashRegisterData();
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext);
        bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext);
    }

    public interface ICashRegisterFactory
    {
        ICashRegister Create(Guid deviceId, DeviceSettings settings);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }

        public PaymentActionFailedException(string message, bool canRetry) : base(message)
        {
            CanRetry = canRetry;
        }

        public bool CanRetry { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        int ShowChooser(string title, IReadOnlyList<string> items); // -1 when cancelled
    }
}
