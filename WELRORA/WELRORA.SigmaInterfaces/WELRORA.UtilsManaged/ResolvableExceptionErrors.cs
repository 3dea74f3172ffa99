namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The error codes of <see cref="ResolvableException"/>.
    /// </summary>
    public enum ResolvableExceptionErrors
    {
        /// <summary>
        /// A setting or state that should not stay as it is.
        /// </summary>
        SEVERE
    }
}
