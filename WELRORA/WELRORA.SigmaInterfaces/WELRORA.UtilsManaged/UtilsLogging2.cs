using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The second log channel (e.g. leadframe handling and samples), written to the trace under the
    /// category "Channel2".
    /// </summary>
    public static class UtilsLogging2
    {
        private const string Channel = "Channel2";

        /// <summary>
        /// Logs the message with a time stamp and the calling type and function.
        /// </summary>
        public static void LogChannel2(string message, Type type = null, [CallerMemberName] string functionName = "")
        {
            string caller = type == null ? functionName : type.Name + "." + functionName;
            LogChannel2Msg(caller + ": " + message);
        }

        /// <summary>
        /// Logs the message with a time stamp.
        /// </summary>
        public static void LogChannel2Msg(string message)
        {
            LogChannel2MsgNoTimeStamp(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message);
        }

        public static void LogChannel2MsgNoTimeStamp(string message)
        {
            Trace.WriteLine(message, Channel);
        }
    }
}
