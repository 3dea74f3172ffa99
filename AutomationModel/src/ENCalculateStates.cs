namespace AutomationModel
{
    /// <summary>
    /// Which earlier step a position calculation is searching for while resolving the current one.
    /// </summary>
    internal enum ENCalculateStates:byte
    {
        None,
        LookupMoveBeforePattern, //Patterns use
        LookupMoveBeforeSetFiducial, //Fiducial/Reference use
        LookupSetFiducialBeforeUseFiducial, //Use Fiducial/Reference use
        LookupMoveBeforeEntry //matrix element use
    }
}
