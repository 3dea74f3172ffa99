using System;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// An error the operator can resolve: it goes to the list of resolvable errors, and resolving
    /// it runs the resolve function given by the one who reported it.
    /// </summary>
    public class ResolvableException : WELRORAApplicationException
    {
        private readonly Func<Window, bool> _resolve;

        /// <param name="resolve">Resolves the error (the window is the owner of any dialog); true when resolved.</param>
        public ResolvableException(string message, ResolvableExceptionErrors error, Func<Window, bool> resolve)
            : base(message, error)
        {
            _resolve = resolve;
        }

        /// <summary>
        /// Runs the resolve function; true when the error is resolved.
        /// </summary>
        public bool Resolve(Window parent)
        {
            return _resolve != null && _resolve(parent);
        }
    }
}
