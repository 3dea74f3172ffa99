/*
 * Subclass of CondorSigmaException that adds no members, passing the message, ApplicationErrors
 * value and optional inner exception straight to the base constructors.
 */
using System;

namespace WELRORA.CondorSigma
{
    public class BackwardCompatibiltyDigitalIoException : CondorSigmaException
    {
        public BackwardCompatibiltyDigitalIoException(string message, ApplicationErrors applicationError) : base(message, applicationError)
        {
        }

        /// <summary>
        /// Use this overload when wrapping a caught exception, so its cause stays reachable through
        /// the base.
        /// </summary>
        public BackwardCompatibiltyDigitalIoException(string message, ApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner)
        {
        }
    }
}
