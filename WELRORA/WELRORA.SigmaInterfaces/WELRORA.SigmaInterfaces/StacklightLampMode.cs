namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// What one lamp of the stack light does.
    /// </summary>
    public enum StacklightLampMode
    {
        Off,
        On,
        Blinking
    }
}
