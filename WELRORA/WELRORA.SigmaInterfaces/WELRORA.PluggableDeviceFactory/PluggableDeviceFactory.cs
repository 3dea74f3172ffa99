using System;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// The program's pluggable USB devices. No USB plug notification reaches the program here, so
    /// a registered device is never set up again and nothing is held to release.
    /// </summary>
    public class PluggableDeviceFactory : IDisposable
    {
        /// <summary>
        /// Registers a USB device for plug notifications, which do not come here.
        /// </summary>
        public void RegisterUsbDevice(IPluggableDevice device)
        {
        }

        public void Dispose()
        {
        }
    }
}
