using System;
using System.Diagnostics;
using System.Globalization;

namespace AutomationModel
{
    /// <summary>
    /// Writes the automation's run, log and action messages to the trace listeners. The
    /// "logAutomation" switch in app.config (the one the program's automation screens read) turns
    /// it on: level Info (3) or Verbose (4). Without the switch nothing is written.
    /// </summary>
    public static class AutomationLogging
    {
        private static readonly TraceSwitch logAutomation = new TraceSwitch("logAutomation", "Automation run messages");

        public static void LogAutomation(string message)
        {
            if (logAutomation.TraceInfo)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff} Automation: {1}", DateTime.Now, message));
            }
        }
    }
}
