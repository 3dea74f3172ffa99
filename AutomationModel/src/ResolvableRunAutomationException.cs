using System;

namespace AutomationModel
{
    /// <summary>
    /// An error in one entry that the operator may retry, skip or answer with stop.
    /// </summary>
    public class ResolvableRunAutomationException : BaseResolvableAutomationException
    {
        public ResolvableRunAutomationException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
