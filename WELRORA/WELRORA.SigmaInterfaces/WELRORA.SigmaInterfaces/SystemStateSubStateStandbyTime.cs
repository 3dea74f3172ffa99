namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Sub-states of the machine's standby time (SEMI E10 bookkeeping): what the machine waits for,
    /// which also sets how long it may wait.
    /// </summary>
    public enum SystemStateSubStateStandbyTime
    {
        Standby,
        Standard,
        Large,
        TemporaryStandby,
        ConfirmStart_2H,
        TimeOut_0min,
        Detailed
    }
}
