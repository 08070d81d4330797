/*
 * One stored fiscal sale as OrderStorage writes it: the order id, the local time it was saved, the
 * device's fiscal receipt counter and the UNP. DoCheque sets only those four, so its records keep
 * IsInvoice false and InvoiceNumber 0.
 */
using System;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Storages
{
    internal class OrderEntity
    {
        public Guid OrderId { get; set; }
        public DateTime DateTime { get; set; }
        public string FiscalReceiptCount { get; set; }
        public string UNP { get; set; }
        public bool IsInvoice { get; set; }
        public int InvoiceNumber { get; set; }
    }
}
