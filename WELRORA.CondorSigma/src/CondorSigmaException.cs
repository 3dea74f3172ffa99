using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Base of the program's own errors: a message, an <see cref="ApplicationErrors"/> code and
    /// how severe the error is.
    /// </summary>
    [Serializable]
    public class CondorSigmaException : WELRORAApplicationException
    {
        public CondorSigmaException()
            : this(null, ApplicationErrors.Unspecified)
        {
        }

        public CondorSigmaException(string message, ApplicationErrors applicationError)
            : this(message, applicationError, null)
        {
        }

        /// <summary>
        /// Keeps the underlying cause attached.
        /// </summary>
        public CondorSigmaException(string message, ApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = ErrorSeverity.Error;
        }

        /// <summary>
        /// The error code as a number, e.g. for the error list and log.
        /// </summary>
        public int ErrorNumber => Convert.ToInt32(ErrorCode);
    }
}
