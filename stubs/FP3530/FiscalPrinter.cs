// Stand-in for the Datecs FP-3530 fiscal printer's driver library (FP3530.FiscalPrinter).
// The device itself is not here: this class keeps the register's state in memory, checks the
// receipt rules, and prints each line of paper to Paper.
using System;
using System.Globalization;
using System.IO;

namespace FP3530
{
    public class FiscalPrinter
    {
        public static TextWriter Paper = Console.Out;

        public int Operator_Code = 1;
        public int Till_Number = 1;
        public string device_Number_FMemory = "02000001";
        public string device_Serial_Number = "DT000001";

        private int _lastDocument, _fiscalReceipts, _stornoReceipts;
        private decimal _cashSum, _totalIncome, _sum, _paid, _cashPaid;
        private bool _open, _storno, _paying;

        /// <summary>0 and the answer's fields, or a non-zero code and the error's text.</summary>
        public int ExecuteCommand(int command, string data, out string answer)
        {
            answer = "";
            switch (command)
            {
                case 113:
                    answer = _lastDocument.ToString(CultureInfo.InvariantCulture);
                    return 0;
                case 48:
                case 46:
                    if (_open)
                        return Fail("A receipt is already open", out answer);
                    var fields = data.Split(',');
                    _open = true;
                    _storno = command == 46;
                    _paying = false;
                    _sum = _paid = _cashPaid = 0;
                    Print(_storno ? "STORNO RECEIPT " + fields[4] : "FISCAL RECEIPT", "UNP " + fields[3]);
                    if (_storno)
                        Print($"DOC {fields[5]} UNP {fields[6]} {fields[7]} FM {fields[8]}", fields[9]);
                    if (fields.Length > 10)
                        Print("INVOICE " + fields[10]);
                    answer = $"{_lastDocument + 1},{(_storno ? _stornoReceipts : _fiscalReceipts) + 1}";
                    return 0;
                case 60:
                    if (_open)
                        Print("RECEIPT CANCELLED");
                    _open = false;
                    return 0;
                case 70:
                    if (data != "")
                    {
                        _cashSum += Number(data);
                        Print("CASH IN " + data);
                    }
                    answer = Text(_cashSum);
                    return 0;
                case 110:
                    answer = Text(_totalIncome);
                    return 0;
                case 92:
                    Print(new string('-', 26));
                    return 0;
            }

            if (!_open)
                return Fail("No receipt is open", out answer);
            switch (command)
            {
                case 54:
                    Print(data);
                    return 0;
                case 49:
                    if (_paying)
                        return Fail("Payment has started", out answer);
                    // Line1\nLine2\tGroupPrice*Qty;Adjustment
                    var parts = data.Split('\t');
                    var adjusted = parts[1].Substring(1).Split(';');
                    var priceQuantity = adjusted[0].Split('*');
                    decimal line = Math.Round(Number(priceQuantity[0]) * Number(priceQuantity[1]), 2, MidpointRounding.AwayFromZero)
                        + (adjusted.Length > 1 ? Number(adjusted[1]) : 0);
                    _sum += line;
                    Print(parts[0].Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                    Print($"{parts[1][0]} {priceQuantity[0]} x {priceQuantity[1]}" + (adjusted.Length > 1 ? " " + adjusted[1] : "") + " = " + Text(line));
                    return 0;
                case 53:
                    var payment = data.TrimStart('\t');
                    if (payment.Length == 0 || "PNCD".IndexOf(payment[0]) < 0)
                        return Fail("Unknown payment mode", out answer);
                    decimal amount = payment.Length > 1 ? Number(payment.Substring(1)) : Math.Max(0, _sum - _paid);
                    _paying = true;
                    _paid += amount;
                    if (payment[0] == 'P')
                        _cashPaid += amount;
                    Print($"PAYMENT {payment[0]} {Text(amount)}");
                    answer = Text(_sum - _paid);
                    return 0;
                case 56:
                    if (_paid < _sum)
                        return Fail("The payments do not cover the sum", out answer);
                    int sign = _storno ? -1 : 1;
                    decimal change = Math.Max(0, _paid - _sum);
                    _totalIncome += sign * _sum;
                    _cashSum += sign * (_cashPaid - change);
                    _lastDocument++;
                    int receipts = _storno ? ++_stornoReceipts : ++_fiscalReceipts;
                    _open = false;
                    Print("TOTAL " + Text(_sum), "CHANGE " + Text(change), "DOCUMENT " + _lastDocument);
                    answer = $"{_lastDocument},{receipts}";
                    return 0;
            }
            return Fail("Unknown command " + command, out answer);
        }

        private static int Fail(string error, out string answer)
        {
            answer = error;
            return -1;
        }

        private static void Print(params string[] lines)
        {
            foreach (var line in lines)
                Paper.WriteLine(line);
        }

        private static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

        private static string Text(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
