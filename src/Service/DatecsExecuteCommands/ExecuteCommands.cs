/*
 * Thin wrappers over FiscalPrinter.ExecuteCommand. Each returns the device code, where 0 means
 * success, and logs the command, input, code and answer. The receipt wrappers build each command's
 * input: 48 opens a sale receipt, 46 a refund, 49 prints a sale, 53 a payment, 54 text and 92 a
 * divider line; 56 closes the receipt and 60 cancels it. Only CmdCommand touches the printer, and
 * the other wrappers build on it.
 */
using System;
using System.Globalization;
using FP3530;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Service.DatecsExecuteCommands
{
    internal static class ExecuteCommands
    {
        /// <summary>
        /// Every command is logged through PluginContext.Log, so it must be set first; output is
        /// filled even when the code is not 0.
        /// </summary>
        public static int CmdCommand(FiscalPrinter fp, int command, string input, ref string output)
        {
            int code = fp.ExecuteCommand(command, input, out output);
            PluginContext.Log.Debug($"Command {command} ({input}): code {code}, answer {output}");
            return code;
        }

        /// <summary>
        /// The device's answer is dropped.
        /// </summary>
        public static int CmdCommand(FiscalPrinter fp, int command, string input)
        {
            string output = "";
            return CmdCommand(fp, command, input, ref output);
        }

        /// <summary>For the commands that answer two counters separated by a comma.</summary>
        public static int CmdCommand(FiscalPrinter fp, int command, string input, ref string first, ref string second)
        {
            // The answer is split only on success, so on failure both counters keep the caller's
            // values; an answer of 12,7 gives 12 and 7.
            string output = "";
            int code = CmdCommand(fp, command, input, ref output);
            if (code == 0)
            {
                var fields = output.Split(',');
                first = fields[0];
                second = fields[1];
            }
            return code;
        }
    }

    internal static class ExecuteReceipt
    {
        public static int ReceiptCancel(FiscalPrinter fp) => ExecuteCommands.CmdCommand(fp, 60, "");

        /// <summary>
        /// The close command's answer fills the count of all receipts first, then the count of
        /// fiscal receipts.
        /// </summary>
        public static int Close(FiscalPrinter fp, ref string allReceiptCount, ref string fiscalReceiptCount)
            => ExecuteCommands.CmdCommand(fp, 56, "", ref allReceiptCount, ref fiscalReceiptCount);

        public static int ReceiptFiscalText(FiscalPrinter fp, string text) => ExecuteCommands.CmdCommand(fp, 54, text);

        public static int ReceiptDividerLine(FiscalPrinter fp) => ExecuteCommands.CmdCommand(fp, 92, "");

        /// <summary>
        /// The input is the first name line, a newline, the second line, a tab, then the tax group
        /// followed by price*quantity. Coffee, empty, B, 2.50 and 2 give "Coffee\n\tB2.50*2".
        /// </summary>
        public static int Sale(FiscalPrinter fp, string firstPartName, string secondPartName, string taxGroup, string singlePrice, string quantity)
            => ExecuteCommands.CmdCommand(fp, 49, $"{firstPartName}\n{secondPartName}\t{taxGroup}{singlePrice}*{quantity}");

        /// <summary>
        /// The adjustment rides after a semicolon in the quantity field of the same sale command,
        /// so 2 and -0.50 end the input with "*2;-0.50".
        /// </summary>
        public static int SaleDiscountOrIncrease(FiscalPrinter fp, string firstPartName, string secondPartName, string taxGroup, string singlePrice, string quantity, string amount)
            => Sale(fp, firstPartName, secondPartName, taxGroup, singlePrice, quantity + ";" + amount);

        /// <summary>An empty amount pays the rest of the sum.</summary>
        public static int Payment(FiscalPrinter fp, string mode, string amount, ref string output)
            => ExecuteCommands.CmdCommand(fp, 53, "\t" + mode + amount, ref output);
    }

    internal static class ExecuteReceiptFiscal
    {
        /// <summary>
        /// The fields are joined by commas in the order operator, password, till, UNP, for example
        /// "1,1,1,DT000001-0001-0000008".
        /// </summary>
        public static int Open(FiscalPrinter fp, string operatorNumber, string password, string tillNumber, string UNP, ref string allReceiptCount, ref string fiscalReceiptCount)
            => ExecuteCommands.CmdCommand(fp, 48, string.Join(",", operatorNumber, password, tillNumber, UNP), ref allReceiptCount, ref fiscalReceiptCount);

        /// <summary>
        /// Ten comma-joined fields. The date is written as day, month, two-digit year, hour, minute
        /// and second, with no separators: twelve digits.
        /// </summary>
        public static int OpenRefund(FiscalPrinter fp, string operatorNumber, string password, string tillNumber, string UNP, string stornoType,
            string documentNumber, string stornoUNP, DateTime dateTime, string fmNumber, string reason, ref string allReceiptCount, ref string stornoReceiptCount)
            => ExecuteCommands.CmdCommand(fp, 46, string.Join(",", operatorNumber, password, tillNumber, UNP, stornoType, documentNumber, stornoUNP,
                dateTime.ToString("ddMMyyHHmmss", CultureInfo.InvariantCulture), fmNumber, reason), ref allReceiptCount, ref stornoReceiptCount);

        /// <summary>
        /// The same text command as ReceiptFiscalText.
        /// </summary>
        public static int PrintTextAfterTotal(FiscalPrinter fp, string text) => ExecuteReceipt.ReceiptFiscalText(fp, text);
    }

    /// <summary>
    /// RefundInvoiceOpen appends the invoice number to the reason after a comma, so it reaches the
    /// device as an eleventh field.
    /// </summary>
    internal static class ExecuteReceiptInvoice
    {
        /// <summary>The receipt storno with the invoice's number as its last field.</summary>
        public static int RefundInvoiceOpen(FiscalPrinter fp, string operatorNumber, string password, string tillNumber, string invoiceNumber, string UNP,
            string stornoType, string documentNumber, string stornoUNP, DateTime dateTime, string fmNumber, string reason, ref string allReceiptCount, ref string stornoReceiptCount)
            => ExecuteReceiptFiscal.OpenRefund(fp, operatorNumber, password, tillNumber, UNP, stornoType, documentNumber, stornoUNP, dateTime, fmNumber,
                reason + "," + invoiceNumber, ref allReceiptCount, ref stornoReceiptCount);
    }
}
