namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// How severe an error is; sets the state of the global error indicator.
    /// </summary>
    public enum ErrorSeverity
    {
        Error,
        Critcal
    }
}
