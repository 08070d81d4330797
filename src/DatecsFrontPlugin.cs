/*
 * The plug-in's entry registers itself as the host's cash register factory as soon as it is
 * constructed. For each device it then builds a DatecsCashRegister with its own OrderStorage,
 * keyed by the device id.
 */
using System;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Interface;
using Resto.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisters.Service;
using Resto.Front.Api.DatecsCashRegisterPlugin.Storages;
using Resto.Front.Api.Devices;

namespace Resto.Front.Api.DatecsCashRegisterPlugin
{
    /// <summary>The plug-in's entry: the host creates it, and it registers itself as the registers' factory.</summary>
    public sealed class DatecsFrontPlugin : IFrontPlugin, ICashRegisterFactory
    {
        public DatecsFrontPlugin()
        {
            // Needs PluginContext.Operations to be set before the plug-in is created.
            PluginContext.Operations.RegisterCashRegisterFactory(this);
        }

        /// <summary>
        /// Settings of any other type throw InvalidCastException here.
        /// </summary>
        public ICashRegister Create(Guid deviceId, DeviceSettings settings)
            => new DatecsCashRegister(deviceId, (DatecsCashRegisterSettings)settings, new OrderStorage(deviceId));
    }
}
