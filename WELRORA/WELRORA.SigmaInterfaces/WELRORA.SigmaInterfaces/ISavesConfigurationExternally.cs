using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A peripheral whose configuration is kept in a file beside the program and that asks for it to be saved.
    /// </summary>
    public interface ISavesConfigurationExternally : IPeripheral
    {
        void SetConfiguration(byte[] configuration);

        event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;
    }
}
