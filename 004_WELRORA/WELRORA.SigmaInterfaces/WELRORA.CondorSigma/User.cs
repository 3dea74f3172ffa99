using System.Globalization;
using WELRORA.SharedClasses.Users;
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

        public string Name { get; set; }

        /// <summary>
        /// True for the maker's own service user, who sees the maker's options.
        /// </summary>
        public bool IsWELRORAUser { get; set; }

        /// <summary>
        /// The culture of numbers and dates.
        /// </summary>
        public CultureInfo Culture { get; set; }

        /// <summary>
        /// The language of the texts.
        /// </summary>
        public CultureInfo UICulture { get; set; }

        /// <summary>
        /// The password as stored (bytes of its text); null for none.
        /// </summary>
        public byte[] Password { get; set; }

        public UnitSettings UserUnitSettings { get; set; } = new UnitSettings();

        public OperatorLevels OperatorLevel { get; set; }
    }
}
