namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The safety controller of the machine.
    /// </summary>
    public interface ISafetyControl
    {
    }
}
