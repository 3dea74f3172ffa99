/*
 * Loads a leadframe from a magazine slot and, when MoveToPosition is set, moves the index to a
 * stored start position that later leadframe steps measure from. The slot comes from SlotNr unless
 * SetRemotelyControlledSlotNumbers has put the entry under remote control; after that, the first
 * remote slot is used. Refresh takes the start position from the stage's current position. Both
 * Refresh and Execute, when they publish it, write it to the active run settings together with the
 * current index X. The entry also exposes that start position through the position interfaces,
 * always as absolute.
 */
using AutomationModel.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeLoadEntry : AutomationEntry, IAutomationEntryWithPosition, IToolToCameraProvider,
        IRemoteControlledLeadframeLoadEntry
    {
        /// <summary>
        /// Set only by SetRemotelyControlledSlotNumbers and never reset in this class. Once set,
        /// Execute and ToString use _remoteSlotNr for the rest of the entry's life.
        /// </summary>
        private bool _underRemoteControl;

        private int _slotNr = 1;

        private int _remoteSlotNr;

        /// <summary>
        /// This one instance is kept and its fields are overwritten by the setter, never replaced.
        /// </summary>
        private Position _LeadframeStartPosition = new Position();

        private bool _moveToPosition;

        public LeadframeLoadEntry()
            : base()
        {
            CommandType = (byte)ENAutomationCommandTypes.LoadLeadframe;
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Load_leadframe;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditRefresh => true;

        public int SlotNr
        {
            get => _slotNr;
            set
            {
                if (_slotNr == value)
                {
                    return;
                }
                _slotNr = value;
                OnPropertyChanged("SlotNr");
            }
        }

        public bool MoveToPosition
        {
            get => _moveToPosition;
            set
            {
                if (_moveToPosition == value)
                {
                    return;
                }
                _moveToPosition = value;
                OnPropertyChanged("MoveToPosition");
            }
        }

        public Position LeadframeStartPosition
        {
            get => _LeadframeStartPosition;
            set
            {
                // A null value resets the position to all zeros in place. It raises a change
                // notification only if the position was not already equal to a default Position.
                if (value == null)
                {
                    if (_LeadframeStartPosition.Equals(new Position()))
                    {
                        return;
                    }

                    _LeadframeStartPosition.x = 0.0;
                    _LeadframeStartPosition.y = 0.0;
                    _LeadframeStartPosition.z = 0.0;
                    _LeadframeStartPosition.p = 0.0;
                    OnPropertyChanged("LeadframeStartPosition");
                }
                else
                {
                    if (Equals(value, _LeadframeStartPosition))
                    {
                        return;
                    }

                    // A non-null value is copied component by component into the existing
                    // instance, so the caller's object is not kept.
                    _LeadframeStartPosition.x = value.x;
                    _LeadframeStartPosition.y = value.y;
                    _LeadframeStartPosition.z = value.z;
                    _LeadframeStartPosition.p = value.p;
                    OnPropertyChanged("LeadframeStartPosition");
                }
            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            // The out result of the load is discarded, and the load receives the run's
            // cancellation token.
            var slotNr = _underRemoteControl ? _remoteSlotNr : SlotNr;
            ((IServicesForAutomation)tester).LoadLeadFrame(slotNr, false, out var _, GetActiveRunSettings().CancellationToken);

            // The index moves to the start X at index 0, and the run settings then get current
            // index X equal to start X. A leadframe index entry's GetOffset therefore begins at 0:
            // start 20.0 minus current 20.0.
            if (MoveToPosition)
            {
                CancellationToken cancellationToken = GetActiveRunSettings().CancellationToken;
                tester.MoveIndexToTargetPosition(LeadframeStartPosition.x, 0, cancellationToken);

                RunSettings automationSettings = GetActiveRunSettings();
                automationSettings.LeadFrameStartPosition = LeadframeStartPosition;

                // At index Zero X stage is at start position
                automationSettings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
            }
        }

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // The fiducial and calculated-start arguments are ignored; the movement is worked out
            // from the given position against the stored start as an absolute base.
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, new PositionWithIsRelative(LeadframeStartPosition, false, false));
        }

        public override void Refresh(IndexedAutomationEntry indexedentry)
        {
            ITester tester = GetTester();
            // Reads the stage position and, when easy automation is enabled, replaces Z with its
            // alignment height, so the stored start uses that fixed Z.
            Position getPosition = tester.GetPosition(true, true);
            if (Parent.EasyAutomation.IsEnabled)
            {
                getPosition.z = Parent.EasyAutomation.AlignmentHeight;
            }

            // Goes through the setter, which copies into the existing instance and notifies only
            // if the value changed.
            LeadframeStartPosition = getPosition; ;
            RunSettings automationSettings = GetActiveRunSettings();
            automationSettings.LeadFrameStartPosition = LeadframeStartPosition;

            // At index Zero X stage is at start position
            automationSettings.LeadFrameCurrentIndexX = LeadframeStartPosition.x;
        }

        public override string ToString()
        {
            var slotNr = _underRemoteControl ? _remoteSlotNr : SlotNr;

            return string.Format("Leadframe load entry, Slot Nr. : {0}, Lead frame start position: {1}", slotNr,
                EasyAutomationPosition(false));
        }

        /// <summary>
        /// Hands out the stored instance itself, always marked absolute.
        /// </summary>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = LeadframeStartPosition;
            isrelative = false;
        }

        /// <summary>
        /// Does nothing, since the start position is always absolute.
        /// </summary>
        public void SetIsRelative(bool isrelative)
        {
        }

        /// <summary>
        /// Returns false; the position comes from Refresh or SetPosition, not from a calculation.
        /// </summary>
        public bool CanCalculatePosition()
        {
            return false;
        }

        public void SetPosition(Position position, bool isrelative)
        {
            LeadframeStartPosition = position;
        }

        public bool IsContainer()
        {
            return false;
        }

        public BaseXYZVector GetToolToCameraOffset(Position calcpos)
        {
            // Returns null when the tester is already at tool position. If a fiducial entry is
            // found and the stage is at its camera position, that entry supplies the offset.
            // Otherwise the tester computes a sensor-specific offset for the current stage
            // position.
            ITester tester = GetTester();

            if (tester.IsAtToolPosition)
            {
                return null;
            }

            var sfe = FindFiducialEntry();

            if (sfe != null && tester.CurrentStagePosition == sfe.FiducialCameraPosition)
            {
                return sfe.GetToolToCameraOffset(calcpos);
            }

            return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos);
        }

        public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
        {
            // Logs every slot number but switches to remote control using only the first; an empty
            // sequence makes First throw InvalidOperationException after the log call.
            Utils45.LogFunctionCall("slotNumbers: " + string.Join(", ", slotNumbers),"SetRemotelyControlledSlotNumbers");

            _underRemoteControl = true;
            _remoteSlotNr = slotNumbers.First();
        }
    }
}
