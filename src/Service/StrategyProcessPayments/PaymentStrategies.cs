/*
 * Each strategy sends one payment command to an open receipt. The mode is the register's own
 * payment id, or the strategy's default letter when that id is empty. The amount is written with
 * two decimals, or left empty to pay whatever remains.
 */
using System;
using FP3530;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands;
using Resto.Front.Api.DatecsCashRegisterPlugin.Service.Project;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Service.StrategyProcessPayments
{
    internal interface IPaymentProcessingStrategy
    {
        void Process(FiscalPrinter fp, bool isRefund);
    }

    /// <summary>Pays in the register's mode, else the default one; no sum pays the rest. A device error throws.</summary>
    internal abstract class PaymentStrategy : IPaymentProcessingStrategy
    {
        private readonly string _mode;
        private readonly string _amount;

        protected PaymentStrategy(decimal? sum, string paymentRegisterId, string defaultMode)
        {
            // A register id of C overrides the default P.
            _mode = string.IsNullOrEmpty(paymentRegisterId) ? defaultMode : paymentRegisterId;
            // F2 turns 12.5 into 12.50, so cash gives the input "\tP12.50"; a null sum sends just
            // "\tP".
            _amount = sum == null ? "" : SalesHelper.DecimalToFormattedStrings(sum.Value, "F2");
        }

        public void Process(FiscalPrinter fp, bool isRefund)
        {
            string output = "";
            // The device's answer becomes the message of an InvalidOperationException, not the
            // PaymentActionFailedException that FiscalCommand throws.
            if (ExecuteReceipt.Payment(fp, _mode, _amount, ref output) != 0)
                throw new InvalidOperationException(output);
        }
    }

    internal sealed class PaymentCashStrategy : PaymentStrategy
    {
        public PaymentCashStrategy(decimal sum, string paymentRegisterId) : base(sum, paymentRegisterId, "P")
        {
        }
    }

    internal sealed class PaymentCardStrategy : PaymentStrategy
    {
        public PaymentCardStrategy(decimal sum, string paymentRegisterId) : base(sum, paymentRegisterId, "D")
        {
        }
    }

    internal sealed class PaymentInternalServiceStrategy : PaymentStrategy
    {
        /// <summary>
        /// No sum and no register id: it pays the rest in mode P.
        /// </summary>
        public PaymentInternalServiceStrategy() : base(null, null, "P")
        {
        }
    }
}
