/*
 * Cash register operations for a Datecs fiscal device, all working on the shared printer handle
 * _fP and mostly wrapped in FiscalCommand. Payments go through per-payment strategy objects. A
 * receipt is opened with a UNP derived from the device reply, text can be printed after the total,
 * and the receipt is closed with its counters logged. Session opening and pay-in return fresh
 * register data. Most methods bracket their work with start and finish log calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.Project;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.DatecsCashRegisterPlugin.Extensions;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.StrategyProcessPayments;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Service
{
    sealed partial class DatecsCashRegister : ICashRegister, IDisposable
    {
        /// <summary>
        /// Each cash payment gets a strategy, then each card payment, and they run in that order
        /// with isRefund passed through. On any exception the receipt is cancelled and the error is
        /// rethrown as PaymentActionFailedException with the original message, so a partly paid
        /// receipt is not left open.
        /// </summary>
        private void ProcessPayments(ChequeTask chequeTask, IViewManager viewManager, bool isRefund)
        {
            _log.StartMethod();
            try
            {
                List<IPaymentProcessingStrategy> paymentProcessingStrategies = new List<IPaymentProcessingStrategy>();
                chequeTask.CashPayments.ForEach(item => { paymentProcessingStrategies.Add(new PaymentCashStrategy(item.Sum, item.PaymentRegisterId)); });
                chequeTask.CardPayments.ForEach(item => paymentProcessingStrategies.Add(new PaymentCardStrategy(item.Sum, item.PaymentRegisterId)));

                // With no cash and no card payments, a single internal-service strategy is used,
                // so an order with zero payments still gets exactly one payment step.
                if (chequeTask.CardPayments.Count == 0 && chequeTask.CashPayments.Count == 0)
                {
                    paymentProcessingStrategies.Add(new PaymentInternalServiceStrategy());
                }

                paymentProcessingStrategies.ForEach(p => p.Process(_fP, isRefund));
            }
            catch (Exception e)
            {
                // Logged here because the throw below skips the finish call after the try block.
                _log.FinishMethod();
                ExecuteReceipt.ReceiptCancel(_fP);
                throw new PaymentActionFailedException(e.Message, false);
            }

            _log.FinishMethod();
        }
        private void EndFiscalOperation()
        {
            _log.StartMethod();

            string allReceiptCount = "";
            string fiscalReceiptCount = "";
            // Both counters start empty and are filled by Close through ref. They are only used
            // for the debug log.
            FiscalCommand(() => ExecuteReceipt.Close(_fP, ref allReceiptCount, ref fiscalReceiptCount));
            _log.DebugInfo($"AllReceiptCount : {allReceiptCount}. fiscalReceiptCount : {fiscalReceiptCount}");
            _log.FinishMethod();
        }
        private void InitOpenReceipt(out string operatorNumber, out string tillNumber, out string UNP)
        {
            _log.StartMethod();

            // Operator and till numbers come from the device state, not from the caller.
            operatorNumber = _fP.Operator_Code.ToString();
            tillNumber = _fP.Till_Number.ToString();
            string output = "";
            // Opens the fiscal receipt with an empty parameter string. The device reply in output
            // is parsed for the last cheque number, which is combined with the operator number to
            // build the UNP.
            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, CMD_FISCAL_OPEN, "", ref output));

            int lastCheckNumber = SalesHelper.TryGetLastChequeNumber(output);
            UNP = SalesHelper.GetUNP(_fP, lastCheckNumber, operatorNumber);

            _log.FinishMethod("UNP is", UNP);
        }
        private void AddTextInCheque(IEnumerable<string> strings)
        {
            _log.StartMethod("Print data is:", strings);
            // If even one line is longer than MaxLineLength, the whole sequence goes through
            // Substring. Afterwards, blank or whitespace-only lines are skipped, and each
            // remaining line is trimmed and printed with its own command.
            if (strings.Any(x => x.Length > PluginHelpers.MaxLineLength))
            {
                strings = strings.Substring();
            }
            strings.Where(text => !string.IsNullOrWhiteSpace(text)).ForEach(text => FiscalCommand(() => ExecuteReceiptFiscal.PrintTextAfterTotal(_fP, text.Trim())));
            _log.FinishMethod();
        }
        public CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: started.");

            // Only CheckStarted and logging happen here. No device command is sent, and the result
            // is the current register data.
            CheckStarted();

            PluginContext.Log.InfoFormat("Device: {0} ({1}). Session opened.", DeviceName, _deviceId);

            PluginHelpers.Debug(PluginContext.Log, MethodBase.GetCurrentMethod().Name + " :: finished.");

            return GetCashRegisterData();
        }


        public CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager)
        {
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: started.");
            string outputValue = string.Empty;
            CheckStarted();
            // Formats the sum with two decimal places, so 150.5 becomes 150.50 before it is sent
            // as the command parameter.
            string cash = SalesHelper.DecimalToFormattedStrings(task.Sum, "F2");

            FiscalCommand(() => ExecuteCommands.CmdCommand(_fP, COMMAND_CASH_IN_CASH_OUT, cash, ref outputValue));

            PluginContext.Log.InfoFormat("Device: '{0} ({1})'. PayIn.", DeviceName, _deviceId);
            PluginHelpers.Debug(PluginContext.Log, $"{MethodBase.GetCurrentMethod().Name} {task.Sum} :: finished. cash : {cash}. outputValue : {outputValue}");

            return GetCashRegisterData();
        }
    }
}
