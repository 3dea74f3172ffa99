using System.Threading;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Leadframe handling the automation asks of the tester.
    /// </summary>
    public interface IServicesForAutomation
    {
        IWorkholderForLeadframes WorkholderForLeadframes { get; }

        /// <summary>
        /// Loads the leadframe from the magazine slot; false when the slot holds none.
        /// </summary>
        bool LoadLeadFrame(int slotNr, bool readStripId, out string stripId, CancellationToken cancellationToken);
    }
}
