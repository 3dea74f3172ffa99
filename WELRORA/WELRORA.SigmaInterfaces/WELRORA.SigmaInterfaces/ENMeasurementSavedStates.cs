namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// What became of a measurement handed over for saving.
    /// </summary>
    public enum ENMeasurementSavedStates
    {
        NotSaved,
        IsSavedOrOutOfRange,
        EXPORTED,
        SKIPPED
    }
}
