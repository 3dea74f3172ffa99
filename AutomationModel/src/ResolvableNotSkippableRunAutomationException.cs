using System;

namespace AutomationModel
{
    /// <summary>
    /// An error in one entry that the operator may retry or answer with stop, but not skip.
    /// </summary>
    public class ResolvableNotSkippableRunAutomationException : BaseResolvableAutomationException
    {
        public ResolvableNotSkippableRunAutomationException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
