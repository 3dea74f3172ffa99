namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that copies its configuration files into a backup directory.
    /// </summary>
    public interface ISupportsBackup
    {
        void BackupConfigToDirectory(string directory);
    }
}
