using System.Threading;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The part of the program that composes the MEF graph (the main window): it can look again
    /// for the optional modules on this PC.
    /// </summary>
    public interface IMEFCompositionRoot
    {
        /// <summary>
        /// Locates the fixed and optional modules anew and stores the lists in the PC configuration.
        /// </summary>
        void ComposeMEFGraph(CancellationToken cancellationToken);
    }
}
