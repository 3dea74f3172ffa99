using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A fiducial was not found in the camera picture.
    /// </summary>
    public class FindFiducialException : Exception
    {
        public FindFiducialException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
