using System;
using System.Collections.Generic;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// Keeps the pluggable USB devices of the program, so they are set up again when plugged in
    /// and released together when the program ends.
    /// </summary>
    public class PluggableDeviceFactory : IDisposable
    {
        private readonly List<IPluggableDevice> _usbDevices = new List<IPluggableDevice>();

        /// <summary>
        /// Registers a USB device; null or an already registered device is ignored.
        /// </summary>
        public void RegisterUsbDevice(IPluggableDevice device)
        {
            if (device != null && !_usbDevices.Contains(device))
            {
                _usbDevices.Add(device);
            }
        }

        public void Dispose()
        {
            _usbDevices.Clear();
        }
    }
}
