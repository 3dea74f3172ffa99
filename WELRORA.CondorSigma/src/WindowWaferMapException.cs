using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Represents errors that specified for exceptions with Wafer Map 
    /// </summary>
    [Serializable]
    public class WindowWaferMapException : CondorSigmaException
    {
        /// <summary>
        /// Shared by both message-taking constructors, so every instance built with a message is
        /// marked with this severity; change it here to change them all.
        /// </summary>
        private const ErrorSeverity defaultErrorSeverity=ErrorSeverity.Critcal;

        /// <summary>
        /// Initializes a new instance of the WindowWaferMapException class.
        /// </summary>
        public WindowWaferMapException()
        {

        }

        /// <summary>
        /// Constructor that gets a description of the error (/message) and an application error code.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        /// <param name="applicationError">Application error code.</param>
        public WindowWaferMapException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            this.ErrorSeverity = defaultErrorSeverity;
        }

        /// <summary>
        /// Constructor that gets a description of the error (/message)
        /// and an inner exception that caused this exception.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        /// <param name="inner">Inner exception that caused this exception.</param>
        public WindowWaferMapException(string message, CondorSigmaException inner)
            : base(message, (ApplicationErrors)inner.ErrorNumber, inner)
        {
            // The inner exception's error number is cast back to ApplicationErrors so the wrapper
            // reports the same code as the error it wraps; inner must not be null, since it is
            // read before the base constructor runs.
            this.ErrorSeverity = defaultErrorSeverity;
        }
    }
}
