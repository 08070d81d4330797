/*
 * Two printing switches, copied from the device settings when a register is built.
 */
namespace Resto.Front.Api.DatecsCashRegisterPlugin.Interface
{
    internal class CashRegisterInfo
    {
        public bool PrintOrderNumber { get; set; }
        public bool FullCheque { get; set; }
    }
}
