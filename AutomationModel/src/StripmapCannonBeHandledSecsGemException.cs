using System;

namespace AutomationModel
{
    /// <summary>
    /// Reported to the SECS/GEM host: the stripmap does not fit the automation's matrix structure.
    /// </summary>
    public class StripmapCannonBeHandledSecsGemException : RunAutomationException
    {
        public StripmapCannonBeHandledSecsGemException(string message, AutomationApplicationErrors errorCode, Exception innerException = null)
            : base(message, errorCode, innerException)
        {
        }
    }
}
