using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A fixed set of user rights for a window that has no user of its own.
    /// </summary>
    public class UserRightsEvaluatorSimple : IUserRightsEvaluator
    {
        private UserRightsEvaluatorSimple(Window owner, bool isWELRORAUser)
        {
            Owner = owner;
            IsWELRORAUser = isWELRORAUser;
        }

        /// <summary>
        /// The window the rights are evaluated for.
        /// </summary>
        public Window Owner { get; }

        public bool IsWELRORAUser { get; }

        /// <summary>
        /// Rights that allow nothing beyond what every user may do.
        /// </summary>
        public static IUserRightsEvaluator Create_UserRightsEvaluatorNothingAllowed(Window owner)
        {
            return new UserRightsEvaluatorSimple(owner, false);
        }

        /// <summary>
        /// Rights of the given user; only an engineer counts as a WELRORA user.
        /// </summary>
        public static IUserRightsEvaluator Create_UserRightsEvaluator(Window owner, IUser user)
        {
            return new UserRightsEvaluatorSimple(owner, user?.OperatorLevel == WELRORA.CondorSigma.User.OperatorLevels.Engineer);
        }
    }
}
