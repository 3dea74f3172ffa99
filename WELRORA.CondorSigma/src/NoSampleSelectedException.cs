namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An action needs the current sample (e.g. its measurements) but no sample is selected.
    /// </summary>
    public class NoSampleSelectedException : CondorSigmaException
    {
        public NoSampleSelectedException()
            : base("No sample selected", ApplicationErrors.NoSampleSelected)
        {
        }
    }
}
