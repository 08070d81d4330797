/*
 * Small helpers for the register: a log forwarder, an eager ForEach, splitting text into
 * 26-character printer lines, tax-group checks for sales, asking for a storno type and mapping it
 * to a letter, and copying order items with their nested modifiers into PluginItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DatecsCashRegisterPlugin.Models;
using Resto.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Extensions
{
    internal static class PluginHelpers
    {
        /// <summary>
        /// The longest line that Substring yields.
        /// </summary>
        public const int MaxLineLength = 26;

        public static void Debug(ILog log, string message) => log.Debug(message);

        /// <summary>
        /// Runs the action eagerly, in order, on any enumerable.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>Cuts each line into pieces of at most 26 characters, the printer's line.</summary>
        public static IEnumerable<string> Substring(this IEnumerable<string> lines)
        {
            // Lazy; an empty line yields nothing, and a 60-character line yields pieces of 26, 26
            // and 8 characters.
            foreach (var line in lines)
                for (int start = 0; start < line.Length; start += MaxLineLength)
                    yield return line.Substring(start, Math.Min(MaxLineLength, line.Length - start));
        }

        /// <summary>A sale needs a tax group, unless the payment type is a fast replacement.</summary>
        public static bool ValidateSale(this ChequeSale sale, bool isPaymentTypeFastReplacement)
            => !string.IsNullOrEmpty(sale.TaxId) || isPaymentTypeFastReplacement;

        /// <summary>
        /// The sale's own TaxId wins, so TaxId B gives B, and an empty or null TaxId gives
        /// defaultGroup.
        /// </summary>
        public static string GetTaxGroup(this ChequeTask chequeTask, string defaultGroup, ChequeSale sale)
            => string.IsNullOrEmpty(sale.TaxId) ? defaultGroup : sale.TaxId;
    }

    internal static class PluginStornoTypeHelpers
    {
        /// <summary>Asks the host's chooser for the storno type: operator error, return or tax base reduction.</summary>
        public static string GetStornoType(IViewManager viewManager)
        {
            // The chooser answers a 0-based index, or -1 when nothing was chosen.
            int chosen = viewManager.ShowChooser(Resource.StornoTypeTitleString, new[]
            {
                Resource.StornoTypeOperatorErrorString, Resource.StornoTypeReturnString, Resource.StornoTypeTaxBaseReductionString
            });
            // Anything outside 0 to 2, including -1, stops the refund with an exception.
            if (chosen < 0 || chosen > 2)
                throw new PaymentActionFailedException(Resource.StornoTypeNotChosenString);
            // The index picks one letter: 0 gives E, 1 gives R and 2 gives T.
            return "ERT".Substring(chosen, 1);
        }
    }

    internal static class PluginItemFactory
    {
        /// <summary>
        /// Lazy at the top level, while each item's modifiers are copied eagerly and recursively
        /// with the same mapping.
        /// </summary>
        public static IEnumerable<PluginItem> GetOrderItems(Order order) => order.Items.Select(GetPluginItem);

        private static PluginItem GetPluginItem(OrderItem item) => new PluginItem
        {
            NameProduct = item.Name,
            Amount = item.Amount,
            Price = item.Price,
            ResultSum = item.ResultSum,
            Discount = item.DiscountSum,
            Increase = item.IncreaseSum,
            TaxId = item.TaxId,
            Modifiers = item.Modifiers.Select(GetPluginItem).ToList()
        };
    }
}
