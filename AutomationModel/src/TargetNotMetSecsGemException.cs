using System;

namespace AutomationModel
{
    /// <summary>
    /// Reported to the SECS/GEM host: the requested maximum number of units cannot be tested.
    /// </summary>
    public class TargetNotMetSecsGemException : RunAutomationException
    {
        public TargetNotMetSecsGemException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
