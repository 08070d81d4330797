/*
 * A copy of an order item for printing, made by PluginItemFactory: name, amount, price, result
 * sum, discount and increase sums, tax id, and modifiers as nested items of the same shape.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Models
{
    internal class PluginItem
    {
        public string NameProduct { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal Discount { get; set; }
        public decimal Increase { get; set; }
        public string TaxId { get; set; }
        public List<PluginItem> Modifiers { get; set; }
    }
}
