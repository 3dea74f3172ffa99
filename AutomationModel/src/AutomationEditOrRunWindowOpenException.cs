using System;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    /// <summary>
    /// An automation cannot be opened for edit or run while another automation window is open.
    /// </summary>
    public class AutomationEditOrRunWindowOpenException : WELRORAApplicationException
    {
        public AutomationEditOrRunWindowOpenException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
