using System.Collections.Generic;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The authorisations of a user group: its operator level and its right on each element.
    /// </summary>
    public class UserInterfaceAuthorisations
    {
        public User.OperatorLevels OperatorLevel { get; set; } = User.OperatorLevels.Operator;

        public List<UIAuthorisation> Authorisations { get; set; } = new List<UIAuthorisation>();
    }
}
