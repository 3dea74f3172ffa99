namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device that asks the tester to move slowly (e.g. while the door is open).
    /// </summary>
    public interface ISlowSpeedModeProvider
    {
    }
}
