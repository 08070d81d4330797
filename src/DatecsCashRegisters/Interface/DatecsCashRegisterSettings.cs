/*
 * Settings for one Datecs register: a device name and four boolean switches. Each switch starts as
 * a new instance, so reading its Value needs no null check when a settings file leaves it out.
 */
using Resto.Front.Api.Data.Device;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface
{
    public class DatecsCashRegisterSettings : DeviceSettings
    {
        public string DeviceName { get; set; }
        public DeviceBooleanSetting FullChequeSetting { get; set; } = new DeviceBooleanSetting();
        public DeviceBooleanSetting PrintOrderNumberSetting { get; set; } = new DeviceBooleanSetting();
        public DeviceBooleanSetting PrintGuestNameSetting { get; set; } = new DeviceBooleanSetting();
        public DeviceBooleanSetting PaymentTypeFastReplacementSetting { get; set; } = new DeviceBooleanSetting();
    }
}
