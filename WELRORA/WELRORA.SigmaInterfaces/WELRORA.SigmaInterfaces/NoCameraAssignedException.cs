using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// No camera is assigned to the asked stage position.
    /// </summary>
    public class NoCameraAssignedException : Exception
    {
        public NoCameraAssignedException(string message) : base(message)
        {
        }
    }
}
