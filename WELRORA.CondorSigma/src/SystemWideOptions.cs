namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Options of the program that are not user settings.
    /// </summary>
    public static class SystemWideOptions
    {
        /// <summary>
        /// After the tester is set up, the resolvable errors the operator selects are resolved (which
        /// may home the axes).
        /// </summary>
        public static bool ResolveErrorsAndHomingAfterInitialization { get; set; } = true;
    }
}
