using System.Globalization;
using FP3530;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Service.Project
{
    internal static class SalesHelper
    {
        public static string DecimalToFormattedStrings(decimal value, string format)
            => value.ToString(format, CultureInfo.InvariantCulture);

        /// <summary>The last document number that the device answered, 0 when the answer holds none.</summary>
        public static int TryGetLastChequeNumber(string output)
        {
            int number;
            return int.TryParse(output, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>The unique sale number of the next receipt: serial-operator-number, e.g. DT000001-0001-0000008.</summary>
        public static string GetUNP(FiscalPrinter fp, int lastChequeNumber, string operatorNumber)
            => $"{fp.device_Serial_Number}-{int.Parse(operatorNumber, CultureInfo.InvariantCulture):D4}-{lastChequeNumber + 1:D7}";

        public static void GetDiscountOrIncreaseAmount(decimal increase, decimal discount, out decimal amount)
        {
            amount = increase - discount;
        }
    }
}
