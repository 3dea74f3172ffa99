using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Raised by a peripheral that stores its settings outside the database when its settings
    /// changed, so the tester configuration is stored again.
    /// </summary>
    public class SaveConfigurationRequestEventArgs : EventArgs
    {
    }
}
