using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An automation step that loads leadframes from magazine slots a remote host chooses.
    /// </summary>
    public interface IRemoteControlledLeadframeLoadEntry
    {
        void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers);
    }
}
