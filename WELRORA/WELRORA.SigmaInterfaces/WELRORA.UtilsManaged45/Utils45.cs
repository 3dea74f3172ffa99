using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// Logging of function calls and background tasks to the trace, with a time stamp.
    /// </summary>
    public static class Utils45
    {
        /// <summary>
        /// The name of the calling function (or the name given).
        /// </summary>
        public static string GetNameOfCallingFunction([CallerMemberName] string functionName = "")
        {
            return functionName;
        }

        /// <summary>
        /// "Type.Function" for the caller's type, or just the function without caller.
        /// </summary>
        public static string GetFunctionCallDescriptionWithoutTimeStamp(object caller, string functionName)
        {
            return caller == null ? functionName : caller.GetType().Name + "." + functionName;
        }

        public static void LogFunctionCall(object caller, [CallerMemberName] string functionName = "")
        {
            Log(GetFunctionCallDescriptionWithoutTimeStamp(caller, functionName));
        }

        public static void LogFunctionCall(string message, string functionName)
        {
            Log(functionName + ": " + message);
        }

        public static void LogFunctionCall(string message, Type type, string functionName)
        {
            Log(type.Name + "." + functionName + ": " + message);
        }

        public static void LogStartBackgroundTask([CallerMemberName] string functionName = "")
        {
            LogStartBackgroundTask(null, null, functionName);
        }

        public static void LogStartBackgroundTask(object caller, [CallerMemberName] string functionName = "")
        {
            LogStartBackgroundTask(caller, null, functionName);
        }

        public static void LogStartBackgroundTask(object caller, string message, string functionName)
        {
            string description = GetFunctionCallDescriptionWithoutTimeStamp(caller, functionName);
            Log($"Background task {description} started on thread {Thread.CurrentThread.ManagedThreadId}" + (message == null ? string.Empty : ": " + message));
        }

        /// <summary>
        /// Logs an action the operator took (e.g. a button he pressed).
        /// </summary>
        public static void OperatorLogSend(string message)
        {
            Log("Operator: " + message);
        }

        /// <summary>
        /// Logs an action the operator took in the caller's screen, as "Type.Function".
        /// </summary>
        public static void OperatorLogSend(object caller, [CallerMemberName] string functionName = "")
        {
            OperatorLogSend(GetFunctionCallDescriptionWithoutTimeStamp(caller, functionName));
        }

        /// <summary>
        /// Logs a message under the given category name.
        /// </summary>
        public static void LogCategoryNameAndMessage(string categoryName, string message)
        {
            Log(categoryName + ": " + message);
        }

        private static void Log(string text)
        {
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
        }
    }
}
