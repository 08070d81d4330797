/*
 * Application settings with one user-scoped flag, FiscalInvoices, which is false until it is saved
 * otherwise. Default is a single synchronized instance shared by all callers.
 */
using System.Configuration;

namespace Resto.Front.Api.DatecsCashRegisterPlugin.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FiscalInvoices
        {
            get { return (bool)this[nameof(FiscalInvoices)]; }
            set { this[nameof(FiscalInvoices)] = value; }
        }
    }
}
