/*
 * A container entry that repeats its child entries once per operator-selected leadframe magazine
 * slot. PrepareLocations shows the selection dialogs, turns the selected rows into slot numbers
 * and sorts them. GetNrOfRepeats reports how many slots were selected, and SetCurrentRepeatNr
 * picks the slot for each repeat. Execute then loads that slot's leadframe and records the tester
 * position as the start position. A failed load is reported to the remote host and stops the
 * children from running for that slot. With nested matrix selection on, the current slot is
 * appended to the cell postfixes and to the nested matrix element list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

using AutomationModel.ViewModels;
using AutomationModel.Views;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeLoadMultipleEntry : AutomationContainerWithNameAndDescription, IAmContainer,
        IAmContainerReference, IAutomationEntryWithPosition, IAutomationEntryWithCellSelection
    {
        /// <summary>
        /// Backs NumberOfSlots, default 1; it is handed to the selection dialog only when nested
        /// selection is off.
        /// </summary>
        private int _numberOfElements = 1;
        private WELRORA.CondorSigma.Position _leadframeStartPosition = new WELRORA.CondorSigma.Position();
        /// <summary>
        /// Reset to true at each Execute, set to false when a load fails, and returned by
        /// ProcessContainer.
        /// </summary>
        private bool _processContainer = true;
        private bool _allowNestedMatrixSelection;
        /// <summary>
        /// One-based slot numbers, cleared and refilled by PrepareLocations and kept in ascending
        /// order afterwards.
        /// </summary>
        private readonly List<int> _selectedSlots = new List<int>();
        /// <summary>
        /// Slot for the current repeat; 0 means none is set, so Execute loads nothing and the
        /// postfix methods fall back to the first selected slot.
        /// </summary>
        private int _slotNr;

        [XmlIgnore]
        public override string TypeName => Resources.Load_leadframe_multiple;

        [XmlIgnore]
        public override bool SupportEditAction => true;

        [XmlIgnore]
        public override bool SupportEditRefresh => false;

        public bool GetSlotsFromHost { get; set; }

        public int NumberOfSlots
        {
            get => _numberOfElements;
            set
            {
                if (_numberOfElements != value)
                {
                    _numberOfElements = value;
                    OnPropertyChanged(nameof(NumberOfSlots));
                }
            }
        }

        public bool AllowNestedMatrixSelection
        {
            get => _allowNestedMatrixSelection;
            set
            {
                // Unlike NumberOfSlots, this notifies on every assignment, even when the value is
                // unchanged.
                _allowNestedMatrixSelection = value;
                OnPropertyChanged(nameof(AllowNestedMatrixSelection));
            }
        }

        public LeadframeLoadMultipleEntry()
        {
            CommandType = (int) ENAutomationCommandTypes.LoadMultipleLeadframe;
        }

        public WELRORA.CondorSigma.Position LeadframeStartPosition
        {
            get
            {
                // Each read pushes the position to SetStartPosition, so the container's start
                // position follows this value.
                SetStartPosition(_leadframeStartPosition);
                return _leadframeStartPosition;
            }
            set
            {
                // A null value is treated as an all-zero position, so null and a zero position
                // count as equal.
                if (_leadframeStartPosition.Equals(value ?? new WELRORA.CondorSigma.Position()))
                {
                    return;
                }

                // Components are copied into the existing instance instead of replacing it, and
                // missing values become 0.
                _leadframeStartPosition.x = value?.x ?? 0.0;
                _leadframeStartPosition.y = value?.y ?? 0.0;
                _leadframeStartPosition.z = value?.z ?? 0.0;
                _leadframeStartPosition.p = value?.p ?? 0.0;
                SetStartPosition(_leadframeStartPosition);
                OnPropertyChanged(nameof(LeadframeStartPosition));
            }
        }

        public override void Action(IndexedAutomationEntry indexedentry)
        {
            // A manual action opens the slot selection dialogs, then runs the first selected slot
            // only; if nothing was selected, nothing runs.
            PrepareLocations(true);
            if (_selectedSlots.Count == 0)
            {
                return;
            }

            // Repeat numbers are one-based, so 1 selects the lowest selected slot.
            SetCurrentRepeatNr(1);
            Execute(indexedentry, true, false);
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
        {
            _processContainer = true;

            // With no slot set, nothing is loaded, and because _processContainer was just set to
            // true, the children still run.
            if (_slotNr > 0)
            {
                SetRunAutomationMessage($"Loading leadframe from slot number {_slotNr}");
                RunSettings runSet = GetActiveRunSettings();
                WELRORA.CondorSigma.ITester t = GetTester();

                bool loaded = t.LoadLeadFrame(_slotNr, false, out string _, runSet.CancellationToken);
                // The tester position is recorded whether or not the load succeeded.
                LeadframeStartPosition = t.GetPosition(true, true);

                if (!loaded)
                {
                    var ex = new LeadframeNotLoadedSecsGemException($"Leadframe not available for slot {_slotNr}",
                        AutomationApplicationErrors.LeadframeNotLoaded);
                    // The failure is reported, if a remote host exists, but not thrown, so the run
                    // goes on with the next slot.
                    runSet.RemoteHost?.ReportException(ex);

                    _processContainer = false;
                }
            }
        }

        public override bool ProcessContainer()
        {
            return _processContainer;
        }

        public override void Refresh(IndexedAutomationEntry indexedentry)
        {
            // No action required.
        }

        public override string ToString()
        {
            return $"Leadframe load multiple entry, Lead frame start position: {EasyAutomationPosition(false)}";
        }

        // IAutomationEntryWithPosition
        public void GetPosition(out WELRORA.CondorSigma.Position position, out bool isrelative)
        {
            position = LeadframeStartPosition;
            isrelative = false;
        }

        public void SetIsRelative(bool isrelative)
        {
        }

        public bool CanCalculatePosition()
        {
            return false;
        }

        public void SetPosition(WELRORA.CondorSigma.Position position, bool isrelative)
        {
        }

        // End IAutomationEntryWithPosition

        // IAmContainer
        public bool IsContainer()
        {
            return true;
        }

        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        public bool IsFiducial()
        {
            return false;
        }

        public bool SupportsAdd()
        {
            return true;
        }

        public void PrepareContainer(WELRORA.CondorSigma.Position pos)
        {
            SetStartPosition(LeadframeStartPosition);
        }
        // End IAmContainer

        public override int GetNrOfRepeats()
        {
            // This is zero when nothing was selected or the selection failed.
            int repeats = _selectedSlots.Count;
            SetRunAutomationMessage($"Get number of repeats: {repeats}");

            return repeats;
        }

        public override int GetNrOfExecutions()
        {
            // For example, 3 slots and a base count of 4 give 12 executions.
            return _selectedSlots.Count * base.GetNrOfExecutions();
        }

        public virtual string SetCurrentRepeatNr(int repeatNr)
        {
            // The indexer throws when repeatNr is below 1 or above the selected count. This method
            // always returns null.
            _slotNr = _selectedSlots[repeatNr - 1];
            SetRunAutomationMessage($"Repeat number {repeatNr}, prepared leadframe slot number for {_slotNr}");

            return null;
        }

        public void ResetRepeatNr()
        {
        }

        public void SetCurrentActiveCell(int x, int y)
        {
            // Converts a row to a slot number counted from the magazine size. For example, a
            // magazine of 10 and y = 3 give slot 7, which matches the mapping in PrepareLocations.
            _slotNr = GetTester().GetNumberOfLeadframesInMagazine() - y;
        }

        /// <inheritdoc />
        public override string GetCurrentCellPostfix()
        {
            if (!AllowNestedMatrixSelection)
            {
                return base.GetCurrentCellPostfix();
            }

            // FirstOrDefault yields 0 when no slot is selected.
            int slot = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
            string cellPostfix = base.GetCurrentCellPostfix();
            // For example, slot 4 appends "o:0c:0r:4" to the base postfix.
            return $"{cellPostfix}o:0c:0r:{slot}";
        }

        public override string GetCurrentCellAndMatrixPostfix()
        {
            if (!AllowNestedMatrixSelection)
            {
                return base.GetCurrentCellAndMatrixPostfix();
            }

            int slot = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
            string cellAndMatrixPostfix = base.GetCurrentCellAndMatrixPostfix();

            return $"{cellAndMatrixPostfix}Leadframe|0|{slot}|";
        }

        public override IList<Point> GetCurrentMatrixElementNested()
        {
            if (!AllowNestedMatrixSelection)
            {
                return base.GetCurrentMatrixElementNested();
            }

            int slot = _slotNr > 0 ? _slotNr : _selectedSlots.FirstOrDefault();
            IList<Point> elements = base.GetCurrentMatrixElementNested();
            // The point is added to the list returned by the base method, so that list itself is
            // changed.
            elements.Add(new Point(0, slot));

            return elements;
        }

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex)
        {
            // Possibly swallow the following exceptions:
            // LeadframeMagazineSlotEmptyException
            return (ex as LeadframeMagazineSlotEmptyException) != null;
        }

        public override List<MatrixLocation> PrepareLocations(bool onlyMatrices = false)
        {
            // Cleared before the dialogs, so an earlier slot does not survive a new selection.
            _slotNr = 0;
            WELRORA.CondorSigma.ITester t = GetTester();
            int leadframesInMagazine = t.GetNumberOfLeadframesInMagazine();

            _selectedSlots.Clear();

            // The dialogs are created and shown inside this delegate passed to Invoke, and the
            // slot list is filled there before the sort below.
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    var matrixSelector = new ViewModelMatrixSelector();
                    var matrixSelectorWindow = new ViewWindowMatrixSelection
                    {
                        DataContext = matrixSelector,
                    };

                    // This dialog's result is not checked; only the cell selection dialog below
                    // decides whether the operator canceled.
                    matrixSelectorWindow.ShowDialog();

                    // With nested selection, the view model is built on this entry. Otherwise it
                    // is built on the run storage and lets the operator set the slot count.
                    var sub = AllowNestedMatrixSelection
                        ? new ViewModelSelectMatrixCells(this, leadframesInMagazine) { AllowRandomise = true }
                        : new ViewModelSelectMatrixCells(GetRunStorage(), leadframesInMagazine)
                        {
                            AllowRandomise = true, NumberOfSlots = NumberOfSlots, ShowSetNrOfLeadframeSlots = true,
                        };

                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowSelectMatrixCells(sub));
                    if (!sub.ClosedWithOk)
                    {
                        // The exception filter below lets this exception through, so a cancel
                        // reaches the caller.
                        throw new RunAutomationException("Leadframe selection was canceled.",
                            AutomationApplicationErrors.OperatorCancelRequested);
                    }

                    if (AllowNestedMatrixSelection)
                    {
                        sub.StoreLocationsInSubmatrices();
                    }

                    List<string> locationStringList = sub.GetSelectedLocationStrings();
                    // For each row i, a selected location containing "Leadframe|0|i|" adds slot n
                    // - i, where n is the magazine size. For example, with n = 10, row 0 gives
                    // slot 10 and row 9 gives slot 1, so slots range from 1 to n.
                    for (int i = 0; i < leadframesInMagazine; i++)
                    {
                        if (locationStringList.Any((s) => s.Contains($"Leadframe|0|{i}|")))
                        {
                            _selectedSlots.Add(leadframesInMagazine - i);
                        }
                    }
                }
                catch (Exception e) when (!(e is RunAutomationException))
                {
                    // A cancel is passed on to the caller to stop the run. Any other dialog failure
                    // is handled here and not rethrown, so the run continues with whatever slots
                    // were collected before the failure, possibly none, which gives zero repeats.
                    Utils.HandleException(e, false);
                }
            });

            // Sorting makes the repeats run from the lowest slot upward. Resetting _slotNr leaves
            // no slot current until SetCurrentRepeatNr or SetCurrentActiveCell sets one.
            _selectedSlots.Sort();
            _slotNr = 0;

            return base.PrepareLocations(onlyMatrices);
        }
    }
}
