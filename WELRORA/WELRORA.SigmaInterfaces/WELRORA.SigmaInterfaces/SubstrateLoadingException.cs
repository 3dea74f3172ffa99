using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Loading a substrate failed; the error code is a SubstrateLoadingErrors value.
    /// DoNotUnloadAutomatically asks to leave the substrate where it is, so the operator can handle it.
    /// </summary>
    public class SubstrateLoadingException : WELRORAApplicationException
    {
        public SubstrateLoadingException(string message, SubstrateLoadingErrors error, bool doNotUnloadAutomatically = false) : base(message, error)
        {
            DoNotUnloadAutomatically = doNotUnloadAutomatically;
        }

        public bool DoNotUnloadAutomatically { get; }
    }
}
