using System;

namespace AutomationModel
{
    /// <summary>
    /// Reported to the SECS/GEM host: no leadframe could be loaded from a magazine slot.
    /// </summary>
    public class LeadframeNotLoadedSecsGemException : RunAutomationException
    {
        public LeadframeNotLoadedSecsGemException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
