using System;
using System.Threading;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// A device that can be plugged in and removed while the program runs.
    /// </summary>
    public interface IPluggableDevice
    {
        /// <summary>
        /// Raised when the device has been set up (plugged in) or removed.
        /// </summary>
        event EventHandler<PluggableDeviceSetupChanged> SetupChanged;

        /// <summary>
        /// Connects to the device and sets it up; raises <see cref="SetupChanged"/>.
        /// </summary>
        void Setup(CancellationToken cancellationToken);
    }
}
