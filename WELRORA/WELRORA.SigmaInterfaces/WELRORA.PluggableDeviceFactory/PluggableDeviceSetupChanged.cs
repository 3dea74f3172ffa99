using System;

namespace WELRORA.PluggableDeviceFactory
{
    /// <summary>
    /// Tells whether a pluggable device is now set up (true) or removed (false).
    /// </summary>
    public class PluggableDeviceSetupChanged : EventArgs
    {
        public bool Setup { get; }

        public PluggableDeviceSetupChanged(bool setup)
        {
            Setup = setup;
        }
    }
}
