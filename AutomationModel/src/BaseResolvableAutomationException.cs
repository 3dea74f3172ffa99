using System;

namespace AutomationModel
{
    /// <summary>
    /// Common base of the errors for which the operator is asked how to go on (retry, skip or stop) before the run ends.
    /// </summary>
    public abstract class BaseResolvableAutomationException : RunAutomationException
    {
        protected BaseResolvableAutomationException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
            NotResolvableInAutomation = false;
        }
    }
}
