using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Base of the application's own errors: a message with the error code (a member of an enumeration
    /// marked with <see cref="ErrorCategoryAttribute"/>) that says what went wrong.
    /// </summary>
    public class WELRORAApplicationException : ApplicationException
    {
        public WELRORAApplicationException(string message, Enum errorCode, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The error code given when the exception was made.
        /// </summary>
        public Enum ErrorCode { get; }

        /// <summary>
        /// True when an automation cannot resolve the error (retry or skip) and must end; false by default.
        /// </summary>
        public bool NotResolvableInAutomation { get; protected set; }

        /// <summary>
        /// True when the error is to be shown to the operator in a message box.
        /// </summary>
        public bool ShowInMessageBox { get; set; }
    }
}
