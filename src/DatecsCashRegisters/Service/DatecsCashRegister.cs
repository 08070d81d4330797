/*
 * Drives a FiscalPrinter for the host's cash register tasks. Start creates the printer and Dispose
 * drops it, and DoCheque, IsChequeOperationSuccessful and GetCashRegisterData call CheckStarted
 * first. Each device command goes through FiscalCommand, which turns a non-zero code into a
 * PaymentActionFailedException that ends the operation. DoCheque saves the register's state to the
 * operation context, opens a sale or refund receipt, prints sales, payments and closing text, and
 * stores sale receipts in OrderStorage. It then answers with the cash and income sums read
 * afterwards. IsChequeOperationSuccessful compares that saved state with the current one.
 */
using System;
using System.Globalization;
using System.Linq;
using FP3530;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Resto.Front.Api.DatecsCashRegisterPlugin.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Models;
using Resto.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands;
using Resto.Front.Api.DatecsCashRegisterPlugin.Storages;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Service
{
    sealed partial class DatecsCashRegister
    {
        /// <summary>Its answer is the last document number.</summary>
        private const int CMD_FISCAL_OPEN = 113;
        /// <summary>
        /// Sent with empty input, its answer is parsed as the register's cash sum.
        /// </summary>
        private const int COMMAND_CASH_IN_CASH_OUT = 70;
        /// <summary>
        /// Sent with empty input, its answer is parsed as the total income sum.
        /// </summary>
        private const int COMMAND_TOTAL_INCOME = 110;
        /// <summary>
        /// Sent in the open-receipt command of every sale receipt.
        /// </summary>
        private const string OPERATOR_PASSWORD = "1";

        /// <summary>
        /// Read once when the register is built, so PluginContext.Log must already be set by then.
        /// </summary>
        private readonly ILog _log = PluginContext.Log;
        private readonly Guid _deviceId;
        private readonly DatecsCashRegisterSettings _datecsCashRegisterSettings;
        private readonly CashRegisterInfo _cashRegisterInfo;
        private readonly OrderStorage _storage;
        /// <summary>
        /// Null before Start and after Dispose, which CheckStarted turns into an
        /// InvalidOperationException.
        /// </summary>
        private FiscalPrinter _fP;

        /// <summary>
        /// The order-number and full-cheque switches are copied once here. The guest-name and
        /// fast-replacement switches are read from the settings on each use.
        /// </summary>
        public DatecsCashRegister(Guid deviceId, DatecsCashRegisterSettings settings, OrderStorage storage)
        {
            _deviceId = deviceId;
            _datecsCashRegisterSettings = settings;
            _storage = storage;
            _cashRegisterInfo = new CashRegisterInfo
            {
                PrintOrderNumber = settings.PrintOrderNumberSetting.Value,
                FullCheque = settings.FullChequeSetting.Value
            };
        }

        public Guid DeviceId => _deviceId;

        public string DeviceName => _datecsCashRegisterSettings.DeviceName;

        private bool NeedPrintGuestName => _datecsCashRegisterSettings.PrintGuestNameSetting.Value;

        private bool IsPaymentTypeFastReplacement => _datecsCashRegisterSettings.PaymentTypeFastReplacementSetting.Value;

        /// <summary>
        /// Calling Start again replaces the printer object with a new one.
        /// </summary>
        public void Start()
        {
            _fP = new FiscalPrinter();
            _log.InfoFormat("Device: {0} ({1}). Started.", DeviceName, _deviceId);
        }

        public void Dispose()
        {
            _fP = null;
        }

        private void CheckStarted()
        {
            if (_fP == null)
                throw new InvalidOperationException(Resource.DeviceNotStartedString);
        }

        /// <summary>
        /// Code 0 means success. Any other code, for example -1, throws with the message "The
        /// fiscal printer refused the command, code -1.", so the steps after it do not run.
        /// </summary>
        private void FiscalCommand(Func<int> command)
        {
            int code = command();
            if (code != 0)
                throw new PaymentActionFailedException(string.Format(Resource.FiscalCommandFailedString, code));
        }

        /// <summary>
        /// Makes two device queries. The answers must be invariant-culture decimals such as 123.45,
        /// or decimal.Parse throws. The documentNumber is passed through unchanged.
        /// </summary>
        private CashRegisterResult GetCashRegisterData(string documentNumber)
        {
            CheckStarted();
            string cashSum = "";
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, COMMAND_CASH_IN_CASH_OUT, "", ref cashSum));
            return new CashRegisterResult { CashSum = decimal.Parse(cashSum, CultureInfo.InvariantCulture), TotalIncomeSum = GetTotalIncomeSum(), DocumentNumber = documentNumber };
        }

        private decimal GetTotalIncomeSum()
        {
            string totalIncomeSum = "";
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, COMMAND_TOTAL_INCOME, "", ref totalIncomeSum));
            return decimal.Parse(totalIncomeSum, CultureInfo.InvariantCulture);
        }

        public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext operationDataContext)
        {
            _log.StartMethod(chequeTask);
            CheckStarted();
            // The state is stored before any receipt command, so IsChequeOperationSuccessful can
            // compare it with the state after the cheque.
            operationDataContext.SetCustomData(GetCurrentState().SerializeState());

            // Both stay null on the refund path, so a refund returns a null DocumentNumber.
            string UNP = null;
            string allReceiptCount = "";
            string fiscalReceiptCount = null;
            if (chequeTask.IsRefund)
            {
                OpenFiscalRefund(chequeTask, viewManager);
            }
            else
            {
                string operatorNumber, tillNumber;
                // InitOpenReceipt supplies the operator, the till and the receipt's UNP.
                InitOpenReceipt(out operatorNumber, out tillNumber, out UNP);
                // The device answers two counters; fiscalReceiptCount takes the second one and
                // becomes the returned DocumentNumber.
                FiscalCommand(() => ExecuteReceiptFiscal.Open(_fP, operatorNumber, OPERATOR_PASSWORD, tillNumber, UNP, ref allReceiptCount, ref fiscalReceiptCount));
            }

            // The receipt is built in order: sales, payments, then the text after the cheque, and
            // EndFiscalOperation closes it.
            ProceedSales(chequeTask, IsPaymentTypeFastReplacement);
            ProcessPayments(chequeTask, viewManager, chequeTask.IsRefund);
            AddTextInCheque(chequeTask.TextAfterCheque);
            EndFiscalOperation();

            // Only sale receipts are saved, keyed by order id with their UNP and receipt count, so
            // they can be looked up by order later.
            if (!chequeTask.IsRefund)
            {
                _storage.Save(new OrderEntity
                {
                    OrderId = chequeTask.OrderId,
                    DateTime = DateTime.Now,
                    FiscalReceiptCount = fiscalReceiptCount,
                    UNP = UNP
                });
            }

            _log.FinishMethod();
            // Read after the receipt is closed, so the sums include this cheque.
            return GetCashRegisterData(fiscalReceiptCount);
        }

        public bool IsChequeOperationSuccessful(ChequeTask chequeTask, IOperationDataContext operationDataContext)
        {
            CheckStarted();
            // If no state was stored, an empty VerifierState stands in, with TotalIncomeSum null.
            return IsChequeOperationSuccessful(chequeTask, GetStateBefore(operationDataContext) ?? new VerifierState(), GetCurrentState());
        }

        private void PrintReceiptLine(string name, decimal? sum, decimal discount, decimal increase, string taxGroup, string singlePrice, string quantity, ref decimal prepaymentSum)
        {
            // The name is cut into 26-character pieces and padded with two empty strings, so both
            // parts always exist. A 30-character name gives 26 and 4 characters, an empty name
            // gives two empty parts, and any piece after the second is dropped.
            var nameParts = new[] { name }.Substring().Concat(new[] { "", "" }).ToList();
            string firstPartName = nameParts[0], secondPartName = nameParts[1];
            // A plain sale is printed only when there is no prepayment and no positive discount or
            // increase; otherwise SetDiscountOrIncrease prints the line and may change
            // prepaymentSum.
            if (prepaymentSum != 0 || discount > 0 || increase > 0)
            {
                SetDiscountOrIncrease(sum, increase, discount, taxGroup, singlePrice, quantity, firstPartName, secondPartName, ref prepaymentSum);
            }
            else
            {
                FiscalCommand(() => ExecuteReceipt.Sale(_fP, firstPartName, secondPartName, taxGroup, singlePrice, quantity));
            }
        }

        private void PrintGuestName(string previousGuestName, ChequeSale sale)
        {
            // A guest name is printed only when it differs from the previous sale's, so
            // consecutive sales of one guest share one header, and an empty name prints nothing.
            if (!string.IsNullOrEmpty(sale.GuestName) && sale.GuestName != previousGuestName)
            {
                FiscalCommand(() => ExecuteReceipt.ReceiptFiscalText(_fP, sale.GuestName));
            }
        }
    }
}
