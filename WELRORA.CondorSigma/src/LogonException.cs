/*
 * Signals a failed logon with an access-denied error code and carries the title to use for the
 * message box that reports it.
 */
namespace WELRORA.CondorSigma
{
    public class LogonException : CondorSigmaException
    {
        public string MessageBoxTitle
        {
            get;
            private set;
        }

        public LogonException(string message, string messageBoxTitle)
            : base(message, ApplicationErrors.AccessDenied)
        {
            MessageBoxTitle = messageBoxTitle;
        }
    }
}
