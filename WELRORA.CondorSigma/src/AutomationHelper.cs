namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Names shared by the automation screens.
    /// </summary>
    public static class AutomationHelper
    {
        /// <summary>
        /// The file extension of an exported automation script.
        /// </summary>
        public const string extensionAutomationScript = ".autom";

        /// <summary>
        /// The file extension of automation scripts exported by older versions.
        /// </summary>
        public const string extensionAutomationScriptLegacy = ".aut";
    }
}
