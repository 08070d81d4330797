/*
 * Opens a refund (storno) receipt on the fiscal device for an order whose original sale is held in
 * local storage. OpenFiscalRefund loads that stored order through GetOrderEntity. It then sends a
 * fiscal-open command, reads the last cheque number from its output and derives a new UNP from it.
 * Finally it opens either a refund invoice or a plain fiscal refund, passing the original sale's
 * date, document number and UNP. Any failure is logged and rethrown as
 * PaymentActionFailedException.
 */
using System;
using System.Runtime.ExceptionServices;

using FP3530;

using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Resto.Front.Api.DatecsCashRegisterPlugin.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands;
using Resto.Front.Api.DatecsCashRegisterPlugin.Storages;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using static Resto.Front.Api.DatecsCashRegisterPlugin.Extensions.PluginLog;
using Environment = System.Environment;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.Project;
using Resto.Front.Api.DatecsCashRegisterPlugin.Properties;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Service
{
    internal sealed partial class DatecsCashRegister : ICashRegister
    {
        #region OpenFiscalRefund

        /// <summary>
        /// Returns true only when the invoice path was taken, so the caller knows which kind of
        /// refund document is now open.
        /// </summary>
        private bool OpenFiscalRefund(ChequeTask chequeTask, IViewManager viewManager)
        {
            StartMethod(_log);
            try
            {
                var orderEntity = GetOrderEntity(chequeTask);
                // Without the stored sale there is no original date, document number or UNP to
                // reference, so the refund cannot be opened.
                if (orderEntity == null)
                {
                    DebugError(_log, "Has no information in the database");
                    throw new PaymentActionFailedException("Has no information in the database.");
                }

                string output = "";
                var storno_DateTime = orderEntity.DateTime;
                // The fiscal memory number comes from the connected device, not from the stored
                // order.
                string storno_FMNumber = _fP.device_Number_FMemory;
                DebugInfo(_log, "storno_FMNumber is", storno_FMNumber);
                var storno_Reason = Resource.ReasonReturnString;
                var allReceiptCount = "";
                var stornoReceiptCount = "";
                string operatorNumber = _fP.Operator_Code.ToString();
                string tillNumber = _fP.Till_Number.ToString();
                DebugInfo(_log, "tillNumber is", tillNumber);

                var storno_Type = PluginStornoTypeHelpers.GetStornoType(viewManager);
                var storno_DocumentNumber = orderEntity.FiscalReceiptCount;
                var storno_UNP = orderEntity.UNP;
                DebugInfo(_log, "storno_UNP is", storno_UNP);
                // This must run before the open-refund call. Its output supplies the last cheque
                // number, which GetUNP combines with the operator number to build the new
                // receipt's UNP.
                FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_FISCAL_OPEN, "", ref output));
                var numberReceipt = SalesHelper.TryGetLastChequeNumber(output);
                string UNP = SalesHelper.GetUNP(_fP, numberReceipt, operatorNumber);
                // Both conditions must hold. For example, an invoice order with FiscalInvoices
                // switched off takes the plain refund path and the method returns false.
                var isFiscalInvoice = orderEntity.IsInvoice && Settings.Default.FiscalInvoices;
                if (isFiscalInvoice)
                {
                    var invoiceNumber = orderEntity.InvoiceNumber.ToString();
                    FiscalCommand(() => ExecuteReceiptInvoice.RefundInvoiceOpen(
                        _fP,
                        operatorNumber,
                        OPERATOR_PASSWORD,
                        tillNumber,
                        invoiceNumber,
                        UNP,
                        storno_Type,
                        storno_DocumentNumber,
                        storno_UNP,
                        storno_DateTime,
                        storno_FMNumber,
                        storno_Reason,
                        ref allReceiptCount,
                        ref stornoReceiptCount));
                }
                else
                {
                    FiscalCommand(() => ExecuteReceiptFiscal.OpenRefund(
                        _fP,
                        operatorNumber,
                        OPERATOR_PASSWORD,
                        tillNumber,
                        UNP,
                        storno_Type,
                        storno_DocumentNumber,
                        storno_UNP,
                        storno_DateTime,
                        storno_FMNumber,
                        storno_Reason,
                        ref allReceiptCount,
                        ref stornoReceiptCount));
                }

                // Both counts are filled through ref by whichever open command ran, and are used
                // here only for logging.
                FinishMethod(_log, $"AllReceiptCount : {allReceiptCount}. stornoReceiptCount : {stornoReceiptCount}");
                return isFiscalInvoice;
            }
            catch (Exception ex)
            {
                // This also catches the PaymentActionFailedException thrown above and wraps it
                // again, keeping only its message.
                DebugError(_log, ex);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// May return null, which OpenFiscalRefund treats as a missing sale record.
        /// </summary>
        private OrderEntity GetOrderEntity(ChequeTask chequeTask)
            => _storage.TryGetOrderEntityByOrderId(chequeTask.OrderId);

        #endregion

        public CashRegisterResult GetCashRegisterData()
            => GetCashRegisterData(null);
    }
}
