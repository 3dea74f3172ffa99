using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The image processing of a picture failed.
    /// </summary>
    public class ImageProcessingException : Exception
    {
        public ImageProcessingException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
