using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Loads a leadframe from a magazine slot that the remote host chose. The host passes its slot
    /// numbers before the run; every execution loads the next one of them.
    /// </summary>
    [Serializable]
    public class LeadframeLoadRemoteEntry : AutomationEntry, IRemoteControlledLeadframeLoadEntry
    {
        private readonly List<int> _remoteSlotNrs = new List<int>();

        private int _nextSlotIndex;

        private Position _leadframeStartPosition = new Position();

        public LeadframeLoadRemoteEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.LoadLeadframeRemote;
        }

        [XmlIgnore]
        public override string TypeName => Resources.Load_leadframe_remote;

        /// <summary>
        /// When set, the X stage goes to the start position after loading and the position is
        /// published to the run settings, as LeadframeLoadEntry does.
        /// </summary>
        public bool MoveToPosition { get; set; }

        public Position LeadframeStartPosition
        {
            get => _leadframeStartPosition;
            set => _leadframeStartPosition = value ?? new Position();
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            if (_nextSlotIndex >= _remoteSlotNrs.Count)
            {
                throw new RunAutomationException("When under remote control, slotnumber(s) should have been passed from the host",
                    AutomationApplicationErrors.WhenUnderRemoteControlSlotnumbersShouldHaveBeenPassedFromTheHost);
            }

            int slotNr = _remoteSlotNrs[_nextSlotIndex++];
            ITester tester = GetTester();
            RunSettings runSettings = GetActiveRunSettings();
            SetRunAutomationMessage($"Loading leadframe from remote slot number {slotNr}");
            ((IServicesForAutomation)tester).LoadLeadFrame(slotNr, false, out var _, runSettings.CancellationToken);

            if (MoveToPosition)
            {
                CancellationToken cancellationToken = runSettings.CancellationToken;
                tester.MoveIndexToTargetPosition(LeadframeStartPosition.x, 0, cancellationToken);
                runSettings.LeadFrameStartPosition = LeadframeStartPosition;
                runSettings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
            }
        }

        /// <summary>
        /// Replaces the host's slot numbers; the next execution loads the first of them.
        /// </summary>
        public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
        {
            Utils45.LogFunctionCall("slotNumbers: " + string.Join(", ", slotNumbers), nameof(SetRemotelyControlledSlotNumbers));
            _remoteSlotNrs.Clear();
            _remoteSlotNrs.AddRange(slotNumbers);
            _nextSlotIndex = 0;
        }

        public override string ToString()
        {
            return $"Leadframe load remote entry, Slot Nrs. : {string.Join(", ", _remoteSlotNrs.Select(s => s.ToString()))}";
        }
    }
}
