namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The tester's axes.
    /// </summary>
    public enum LinearAxis
    {
        X,
        Y,
        Z,
        P
    }
}
