namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device triggered by a digital output.
    /// </summary>
    public interface IDoTrigger
    {
    }
}
