using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A screen or action needs the bond tester but none is connected.
    /// </summary>
    public class NoTesterConnectedException : CondorSigmaException
    {
        public NoTesterConnectedException()
            : this("Tester not connected", null)
        {
        }

        public NoTesterConnectedException(string message, Exception inner)
            : base(message, ApplicationErrors.TesterNotConnected, inner)
        {
        }
    }
}
