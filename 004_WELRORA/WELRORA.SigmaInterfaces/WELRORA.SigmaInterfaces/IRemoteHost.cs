using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A host (e.g. SECS/GEM) that controls the tester remotely and is told how processing goes.
    /// </summary>
    public interface IRemoteHost
    {
        /// <summary>
        /// True when the substrate is unloaded as soon as processing has finished.
        /// </summary>
        bool WhenProcessFinishedUnloadAutomatically { get; }

        void ReportProcessStarted();

        void ReportProcessingCompleted();

        void ReportProcessingStopped();

        void ReportStripIdFail();

        void ReportException(Exception exception);
    }
}
