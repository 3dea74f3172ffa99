namespace WELRORA.ResultCodesCore
{
    /// <summary>
    /// What happens after a measurement has been graded with a result code; stored as a byte
    /// in the result code.
    /// </summary>
    public enum ENResultCodeActions
    {
        None,
        Warning,
        Stop
    }
}
