using System;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    /// <summary>
    /// An error that ends the automation run: no retry or skip is offered.
    /// </summary>
    public class RunAutomationException : WELRORAApplicationException
    {
        public RunAutomationException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
            NotResolvableInAutomation = true;
        }
    }
}
