namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The kind of text on the status line: a progress message or an error; drawn in colour by
    /// <see cref="TextualStateTypeToColorConverter"/>.
    /// </summary>
    public enum TextualStateType
    {
        Message,
        Error
    }
}
