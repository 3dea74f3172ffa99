namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The area an enumeration of error codes belongs to; set on the enumeration with <see cref="ErrorCategoryAttribute"/>.
    /// </summary>
    public enum ErrorCategory
    {
        AUTOMATION,
        CONDOR_SIGMA
    }
}
