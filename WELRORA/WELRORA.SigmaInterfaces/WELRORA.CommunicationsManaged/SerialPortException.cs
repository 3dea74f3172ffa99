using System;
using System.IO;

namespace WELRORA.CommunicationsManaged
{
    /// <summary>
    /// The serial port of a device cannot be opened or does not answer.
    /// </summary>
    [Serializable]
    public class SerialPortException : IOException
    {
        public SerialPortException(string message)
            : base(message)
        {
        }

        public SerialPortException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
