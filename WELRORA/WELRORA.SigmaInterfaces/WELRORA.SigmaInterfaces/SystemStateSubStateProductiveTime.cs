namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Sub-states of the machine's productive time (SEMI E10 bookkeeping).
    /// </summary>
    public enum SystemStateSubStateProductiveTime
    {
        Idle,
        Productive,
        spsProductiveAutomationPause,
        spsProductiveJoystick
    }
}
