namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The air valves of the machine.
    /// </summary>
    public interface IAirValve
    {
    }
}
