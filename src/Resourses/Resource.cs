/*
 * Texts used by the plug-in: exception messages, the storno chooser's title and its three items,
 * and a refund reason. The three items are listed in the order that GetStornoType maps to the
 * letters E, R and T.
 */
namespace Resto.Front.Api.DatecsCashRegisterPlugin.Resourses
{
    internal static class Resource
    {
        public const string ReasonReturnString = "Return of goods";
        public const string UnknownTaxRateString = "The tax group of a product is not set.";
        public const string DeviceNotStartedString = "The cash register is not started.";
        /// <summary>
        /// FiscalCommand fills {0} with the device's non-zero code.
        /// </summary>
        public const string FiscalCommandFailedString = "The fiscal printer refused the command, code {0}.";
        public const string StornoTypeTitleString = "Storno type";
        public const string StornoTypeOperatorErrorString = "Operator error";
        public const string StornoTypeReturnString = "Return";
        public const string StornoTypeTaxBaseReductionString = "Tax base reduction";
        public const string StornoTypeNotChosenString = "No storno type was chosen.";
    }
}
