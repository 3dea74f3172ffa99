using System.Collections.Generic;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// A user control whose elements have rights per user group.
    /// </summary>
    public interface IUserControlWithAuthorisations
    {
        /// <summary>
        /// The authorisations of the elements of the control, with their defaults.
        /// </summary>
        List<UIAuthorisation> GetUIElementsWithAuthorisations();
    }
}
