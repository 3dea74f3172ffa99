namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The stack light on top of the machine.
    /// </summary>
    public interface IStacklight
    {
        void SetState(IStacklightState state);
    }
}
