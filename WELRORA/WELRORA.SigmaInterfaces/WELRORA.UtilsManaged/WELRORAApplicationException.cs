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

        /// <summary>
        /// How severe the error is; an ordinary error unless the thrower says otherwise.
        /// </summary>
        public ErrorSeverity ErrorSeverity { get; set; }

        /// <summary>
        /// True (the default) when repeated reports of this error may be collected into one.
        /// </summary>
        public bool Accumulate { get; set; } = true;

        /// <summary>
        /// True when the buzzer is to sound when the error is reported.
        /// </summary>
        public bool SoundBuzzer { get; set; }

        /// <summary>
        /// True when the error code belongs to an enumeration marked with <see cref="ErrorCategoryAttribute"/>,
        /// so the error has a number of its own (it can be collected and overridden).
        /// </summary>
        public bool IsDistinguishable => ErrorCode != null && Attribute.IsDefined(ErrorCode.GetType(), typeof(ErrorCategoryAttribute));

        /// <summary>
        /// The error's number with its enumeration, e.g. "ApplicationErrors.12": the key of the error
        /// in ErrorOverrides.xml. Empty without an error code.
        /// </summary>
        public string CombinedErrorNumber => ErrorCode == null ? string.Empty : ErrorCode.GetType().Name + "." + Convert.ToInt64(ErrorCode);
    }
}
