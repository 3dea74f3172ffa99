using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Raised by <see cref="MachineParameters.UserChanged"/>: the user now logged in (null when logged out).
    /// </summary>
    public class UserChangedEventArgs : EventArgs
    {
        public UserChangedEventArgs(User user)
        {
            User = user;
        }

        public User User { get; }
    }
}
