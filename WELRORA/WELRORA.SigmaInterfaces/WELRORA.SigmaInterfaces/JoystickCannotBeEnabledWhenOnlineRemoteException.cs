using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The joysticks stay off while the tester is controlled remotely (online remote).
    /// </summary>
    public class JoystickCannotBeEnabledWhenOnlineRemoteException : Exception
    {
        public JoystickCannotBeEnabledWhenOnlineRemoteException(string message) : base(message)
        {
        }
    }
}
