namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that keeps files in its own storage.
    /// </summary>
    public interface IStoreFiles
    {
        byte[] ReadAllBytes(string fileName);
    }
}
