namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Error codes of the shared device and data libraries.
    /// </summary>
    public enum SigmaInterfaceApplicationErrors
    {
        /// <summary>
        /// A die position on the stage was asked for before a reference point was set.
        /// </summary>
        WafermapCalculationNoRefPointDefined,

        /// <summary>
        /// A die position was calculated from one reference point only (no rotation known).
        /// </summary>
        WafermapCalculationOneRefPointDefined,

        /// <summary>
        /// A remotely selected automation (recipe) that cannot be found: no access to a method to run.
        /// </summary>
        ProtectedAccessNoMethod,
        CannotFindAutomationRecipe,

        /// <summary>
        /// The evaluation period of the software has ended.
        /// </summary>
        EvaluationPeriodExpired,

        /// <summary>
        /// The joysticks stay disabled while a remote host has the tester on line.
        /// </summary>
        JoystickCannotBeEnabledWhenOnlineRemote
    }
}
