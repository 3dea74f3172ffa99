namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A load port that takes substrate carriers.
    /// </summary>
    public interface ILoadport
    {
    }
}
