/*
 * Treats a leadframe as a one-row matrix whose columns are its elements, and steps the X stage
 * from one element index to the next. SetCurrentRepeatNr picks the matrix location for a repeat
 * number, goes to safe Z height, moves the index and records the stage's actual X in the shared
 * run settings. GetOffset subtracts the stored start X from that recorded X, and CalculatePosition
 * adds this offset to the start position. The start position comes from the run settings, where a
 * leadframe load entry writes it; if it is null, GetStartPosition throws.
 */
using System;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeIndexEntry : MatrixEntry
    {
        /// <summary>
        /// Starts at 1 and stays 1, because the Rows setter writes 1 whatever value it is given.
        /// </summary>
        private int _rows = 1;

        /// <summary>
        /// Holds the last index passed to MoveToIndex.
        /// </summary>
        private int _index;

        /// <summary>
        /// Position in the prepared location list for the current repeat; repeat 1 maps to 0.
        /// </summary>
        private int _location;

        private double? _positionOfRightEdgeOfLeadframe;

        public LeadframeIndexEntry()
            : base()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Leadframe_index;

        [XmlIgnore]
        public double? PositionOfRightEdgeOfLeadframe
        {
            get => _positionOfRightEdgeOfLeadframe;
            set
            {
                if (_positionOfRightEdgeOfLeadframe == value)
                {
                    return;
                }
                _positionOfRightEdgeOfLeadframe = value;
                OnPropertyChanged("PositionOfRightEdgeOfLeadframe");
            }
        }

        /// <inheritdoc />
        public override int Rows
        {
            // The assigned value is discarded, so the matrix base always sees exactly one row.
            set => _rows = 1;
            get => _rows;
        }

        /// <inheritdoc />
        public override int Columns
        {
            set
            {
                //Do not Remove, this implies the Matrix class beheaviour
            }
            get
            {
                // Falls back to 10 columns when there is no tester or no leadframe workholder. It
                // also returns 10 when the tester query throws, after the exception is passed to
                // Utils.HandleException.
                ITester tester = GetTester();
                if (tester == null || tester.WorkholderForLeadframes == null)
                {
                    return 10;
                }

                try
                {
                    return tester.GetNumberOfElementsInARow();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                    return 10;
                }
            }
        }

        public override Position GetStartPosition()
        {
            RunSettings automationSettings = GetActiveRunSettings();
            ITester tester = GetTester();

            // The start position is read from the run settings on every call rather than kept by
            // this entry, so a reload of the leadframe is picked up at once.
            if (automationSettings.LeadFrameStartPosition == null)
            {
                throw new RunAutomationException("No start position found, make sure to first load the lead frame!",
                    AutomationApplicationErrors.LeadframeNotLoaded);
            }

            base.SetStartPosition(automationSettings.LeadFrameStartPosition);
            return base.GetStartPosition();
        }

        /// <summary>
        /// Does nothing; GetStartPosition feeds the base class through base.SetStartPosition
        /// instead.
        /// </summary>
        public override void SetStartPosition(Position position)
        {
        }

        public override Position GetOffset()
        {
            RunSettings automationSettings = GetActiveRunSettings();
            // Returns null when there are no run settings. The offset is how far the X stage has
            // moved from the start: start x 12.0 and current index X 15.5 give 3.5, with y, z and
            // p set to 0. It expects LeadFrameStartPosition to be set, which GetStartPosition
            // checks.
            if (automationSettings != null)
            {
                var offset = automationSettings.LeadFrameCurrentIndexX -
                             automationSettings.LeadFrameStartPosition.x;
                SetLogAutomationMessage(string.Format(
                    "Lead frame index: {0}, description {1}, active index {2}, current pitch {3}", Name, Description,
                    CurrentActiveColumn, offset));

                Position position = new Position();
                position.x = offset;
                position.y = 0;
                position.z = 0;
                position.p = 0;

                return position;
            }

            return null;
        }

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative,
            FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // All three arguments are ignored. GetStartPosition is evaluated first, so a missing
            // start position throws before GetOffset runs; the absolute start plus the relative
            // offset gives the target.
            return PositionWithIsRelative.Add(
                new PositionWithIsRelative(GetStartPosition(), false, false),
                new PositionWithIsRelative(GetOffset(), true, false), true);
        }

        public override string ToString()
        {
            // Reading Columns may query the tester, so building this text can reach the hardware
            // or fall back to 10.
            return string.Format("Leadframe index entry, Maximum index: {0}", Columns);
        }

        /// <summary>
        /// Moves the index from the start X to the given index. It then stores the stage's measured
        /// X, not a computed one, as LeadFrameCurrentIndexX, which GetOffset reads.
        /// </summary>
        private void MoveToIndex(int index)
        {
            ITester tester = GetTester();
            RunSettings automationSettings = GetActiveRunSettings();
            _index = index;
            tester.MoveIndexToTargetPosition(automationSettings.LeadFrameStartPosition.x, _index, automationSettings.CancellationToken);
            automationSettings.LeadFrameCurrentIndexX = tester.GetPosition(true, true).x;
        }

        public override string SetCurrentRepeatNr(int repeatNr)
        {
            // Repeat numbers start at 1; repeat 3 selects list entry 2.
            _location = repeatNr - 1;

            RunSettings stateOfAutomationRun = GetActiveRunSettings();
            ITester tester = GetTester();

            var listOfElementLocations = PrepareLocations(false);
            // The pause and the cancel check come before any motion, so a cancelled run returns
            // null without moving.
            PauseIfRequested();
            if (stateOfAutomationRun.CancelAutomation())
            {
                return null;
            }

            // Also returns null when the repeat number points past the prepared locations, for
            // example repeat 11 with ten locations.
            if (listOfElementLocations == null || listOfElementLocations.Count <= _location)
            {
                return null;
            }

            MatrixLocation location = listOfElementLocations[_location];
            {
                // Z goes to safe height before the index moves, and the active cell is set to
                // column X in row 0 only afterwards. The returned text shows that column counted
                // from one.
                TesterServices.GotoSafeZHeight(tester, stateOfAutomationRun, EasyAutomation);
                MoveToIndex(location.X);
                SetCurrentActiveCell(location.X, 0);

                return string.Format("Leadframe: ({0}, {1}), Current index: {2}", Name, Description,
                    CurrentActiveColumn + 1);
            }

            return null;
        }
    }
}
