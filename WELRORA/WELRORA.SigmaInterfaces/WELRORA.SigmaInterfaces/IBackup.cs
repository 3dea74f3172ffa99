namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A peripheral whose configuration can be read for a backup and set again from one.
    /// </summary>
    public interface IBackup
    {
        byte[] GetConfiguration();

        void SetConfiguration(byte[] configuration);
    }
}
