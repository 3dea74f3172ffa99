using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Another instance of the program already runs (and holds the tester), so this one cannot
    /// connect to the tester.
    /// </summary>
    public class ApplicationAlreadyRunningException : Exception
    {
        public ApplicationAlreadyRunningException(string message) : base(message)
        {
        }
    }
}
