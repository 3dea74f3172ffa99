namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Tells what the logged-in user may do.
    /// </summary>
    public interface IUserRightsEvaluator
    {
        /// <summary>
        /// True for a service user of the maker.
        /// </summary>
        bool IsWELRORAUser { get; }
    }
}
