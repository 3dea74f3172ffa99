using System.Globalization;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The logged-in user: the culture used for texts and numbers and the operator level that
    /// decides what the user may do.
    /// </summary>
    public class User : IUser
    {
        /// <summary>
        /// Operator levels from lowest to highest.
        /// </summary>
        public enum OperatorLevels
        {
            None,
            Operator,
            Expert,
            Engineer
        }

        public CultureInfo Culture { get; set; }

        public OperatorLevels OperatorLevel { get; set; }
    }
}
