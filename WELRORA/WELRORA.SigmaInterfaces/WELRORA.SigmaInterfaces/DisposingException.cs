using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The device is being disposed (e.g. while the program closes), so the call was not carried out.
    /// </summary>
    public class DisposingException : Exception
    {
        public DisposingException(string message) : base(message)
        {
        }
    }
}
