using System;
using System.Collections.Generic;
using System.Linq;
using AutomationModel.Entries;
using AutomationModel.Models;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Lets the operator pick, during a run, the cells of a matrix (SetupMatrix) or the lead frame
    /// slots of the magazine and, when the lead frame holds a matrix selected during run, the cells
    /// of each slot (SetupLeadframeEntry). The choice is written back on Confirm only.
    /// </summary>
    public class ViewModelMatrixSelector : ViewModelBase
    {
        private MatrixElementEntry _matrixElementEntry;
        private SetLeadframeEntry _setLeadframeEntry;
        private MatrixElementEntry _leadframeMatrixElementEntry;
        private List<int> _selectedSlots;
        private int _nrLeadframesInMagazine;
        private MatrixCellModel _slots;
        private MatrixCellModel _nestedMatrix;
        private string _title;
        private bool _cellSelectionModeEnabled = true;
        private bool _rowSelectionModeEnabled;
        private bool _colSelectionModeEnabled;
        private bool _allSelectionModeEnabled;

        /// <summary>
        /// Registers itself with the shared selection state first: every change of a cell's
        /// IsSelected reports there and reads this view model's Slots and NestedMatrix.
        /// </summary>
        public ViewModelMatrixSelector()
        {
            _nestedMatrix = new MatrixCellModel();
            _title = Resources.ViewWindowMatrixSelectionTitleMatrix;
            Selection.SetViewModel(this);
            InitCommands();
        }

        #region Properties
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// The shared selection state with the selection counts.
        /// </summary>
        public SingletonForMatrixSelection Selection => SingletonForMatrixSelection.Instance;

        /// <summary>
        /// The magazine slots, one row each with the highest slot on top; null for a matrix.
        /// </summary>
        public MatrixCellModel Slots
        {
            get { return _slots; }
            private set { _slots = value; OnPropertyChanged(nameof(Slots)); OnPropertyChanged(nameof(ShowSlots)); }
        }

        /// <summary>
        /// The cells shown: the matrix, or the matrix of the slot selected last.
        /// </summary>
        public MatrixCellModel NestedMatrix
        {
            get { return _nestedMatrix; }
            private set { _nestedMatrix = value; OnPropertyChanged(nameof(NestedMatrix)); OnPropertyChanged(nameof(ShowNestedMatrix)); }
        }

        public bool ShowSlots => Slots != null;

        public bool ShowNestedMatrix => NestedMatrix?.Matrix.Count > 0;

        public bool CellSelectionModeEnabled
        {
            get { return _cellSelectionModeEnabled; }
            set { _cellSelectionModeEnabled = value; OnPropertyChanged(nameof(CellSelectionModeEnabled)); }
        }

        /// <summary>
        /// Clicking a cell sets its whole row alike.
        /// </summary>
        public bool RowSelectionModeEnabled
        {
            get { return _rowSelectionModeEnabled; }
            set { _rowSelectionModeEnabled = value; OnPropertyChanged(nameof(RowSelectionModeEnabled)); }
        }

        /// <summary>
        /// Clicking a cell sets its whole column alike.
        /// </summary>
        public bool ColSelectionModeEnabled
        {
            get { return _colSelectionModeEnabled; }
            set { _colSelectionModeEnabled = value; OnPropertyChanged(nameof(ColSelectionModeEnabled)); }
        }

        /// <summary>
        /// Clicking a cell sets all cells alike.
        /// </summary>
        public bool AllSelectionModeEnabled
        {
            get { return _allSelectionModeEnabled; }
            set { _allSelectionModeEnabled = value; OnPropertyChanged(nameof(AllSelectionModeEnabled)); }
        }

        /// <summary>
        /// True once the operator closed the window with OK.
        /// </summary>
        public bool Confirmed { get; private set; }
        #endregion

        public override void InitCommands()
        {
            // The buttons are handled by the window; the slot buttons use the command of
            // SingletonForMatrixSelection.
        }

        /// <summary>
        /// Offers the cells of the entry's matrix. A fixed row or column (1 and up) limits the
        /// selectable cells to that row or column.
        /// </summary>
        public void SetupMatrix(MatrixElementEntry matrixElementEntry)
        {
            _matrixElementEntry = matrixElementEntry;
            Title = $"{Resources.ViewWindowMatrixSelectionTitleMatrix}: {matrixElementEntry.Name}";
            NestedMatrix = CreateMatrix(matrixElementEntry);
            Selection.NumberOfSelectableCells = NestedMatrix.Matrix.Count((c) => c.IsEnabled);
            Selection.CheckCellSelectionComplete = false;
        }

        /// <summary>
        /// Offers the magazine slots; slots already in selectedSlots (e.g. passed by the remote
        /// host) start selected. Unless nested selection is overruled, a Use Matrix entry of the
        /// lead frame that selects during run gets its cells chosen per slot here. A Use lead frame
        /// entry that selects during run requires its NumberOfSlots.
        /// </summary>
        public void SetupLeadframeEntry(SetLeadframeEntry setLeadframeEntry, UseLeadframeEntry useLeadframeEntry, int nrLeadframesInMagazine, List<int> selectedSlots)
        {
            _setLeadframeEntry = setLeadframeEntry;
            _selectedSlots = selectedSlots;
            _nrLeadframesInMagazine = nrLeadframesInMagazine;
            Title = Resources.ViewWindowMatrixSelectionTitleLeadFrame;

            // Read by SlotModel.ToString for the slot numbers, so it is set before the slots exist.
            Selection.NumberOfLeadframesInMagazine = nrLeadframesInMagazine;

            if (!setLeadframeEntry.OverruleAndDissalowNestedMatrixSelection)
            {
                _leadframeMatrixElementEntry = setLeadframeEntry.AutomationEntries.OfType<MatrixElementEntry>().FirstOrDefault((e) => e.SelectDuringRun && (e.Matrix != null));
            }

            var slots = new MatrixCellModel { MatrixName = Resources.Leadframe, IsSlotSelector = true };
            if (_leadframeMatrixElementEntry != null)
            {
                // Every slot holds a copy of the matrix; the template takes the slot name once its
                // cells are made.
                MatrixCellModel template = CreateMatrix(_leadframeMatrixElementEntry);
                template.MatrixName = Resources.Leadframe;
                slots.FillMatrixSlots(nrLeadframesInMagazine, typeof(MatrixCellModel), template);
                NestedMatrix = slots.Matrix.FirstOrDefault() as MatrixCellModel ?? NestedMatrix;
            }
            else
            {
                slots.FillMatrixSlots(nrLeadframesInMagazine, typeof(SlotModel), null);
            }
            // Only the slots keep the name: SingletonForMatrixSelection tells a slot by it, and the
            // magazine itself (selected along with its slots) must not count as one.
            slots.MatrixName = null;
            Slots = slots;

            bool slotCountRequired = (useLeadframeEntry != null) && useLeadframeEntry.SelectDuringRun && (useLeadframeEntry.NumberOfSlots > 0);
            Selection.NumberOfSelectableSlots = slotCountRequired ? Math.Min(useLeadframeEntry.NumberOfSlots, nrLeadframesInMagazine) : nrLeadframesInMagazine;
            Selection.CheckSlotSelectionComplete = slotCountRequired;
            Selection.NumberOfSelectableCells = Helpers.MatrixSelectorHelpers.GetMatrixItems(slots).Count((c) => c.IsEnabled);
            Selection.CheckCellSelectionComplete = false;

            foreach (var slot in slots.Matrix.Where((s) => selectedSlots.Contains(nrLeadframesInMagazine - s.Row)))
            {
                slot.IsSelected = true;
            }
        }

        /// <summary>
        /// Shows the cells of the slot, when it holds a matrix.
        /// </summary>
        public void SlotSelected(SlotModel slot)
        {
            if (slot is MatrixCellModel matrix)
            {
                NestedMatrix = matrix;
            }
        }

        /// <summary>
        /// Writes the choice back, in the order the operator selected: the matrix cells to the
        /// Use Matrix entry's Locations; the slot numbers to the lead frame's slot list and, per
        /// slot with cells chosen, those cells to the lead frame's Use Matrix entry.
        /// </summary>
        public void Confirm()
        {
            Confirmed = true;
            if (_matrixElementEntry != null)
            {
                _matrixElementEntry.Locations = GetSelectedLocations(NestedMatrix);
            }

            if (_setLeadframeEntry != null)
            {
                _selectedSlots.Clear();
                foreach (var slot in Slots.Matrix.Where((s) => s.IsSelected && s.IsEnabled).OrderBy((s) => s.SelectionPriority))
                {
                    _selectedSlots.Add(_nrLeadframesInMagazine - slot.Row);
                    if ((_leadframeMatrixElementEntry != null) && (slot is MatrixCellModel matrix))
                    {
                        List<MatrixLocation> locations = GetSelectedLocations(matrix);
                        // A slot without chosen cells leaves its cells to be asked for in the run.
                        if (locations.Count > 0)
                        {
                            // The Use Matrix entry keeps its locations per cell of its parent,
                            // here per slot.
                            _setLeadframeEntry.SetCurrentActiveCell(0, slot.Row);
                            _leadframeMatrixElementEntry.Locations = locations;
                        }
                    }
                }
            }
        }

        private static MatrixCellModel CreateMatrix(MatrixElementEntry matrixElementEntry)
        {
            MatrixEntry matrixEntry = matrixElementEntry.Matrix;
            var matrix = new MatrixCellModel { MatrixName = matrixElementEntry.Name };
            // A negative pitch shows that axis reversed, as the machine sees it.
            matrix.FillMatrixCells(matrixEntry.NrRows, matrixEntry.NrColumns, matrixEntry.RowPitch < 0, matrixEntry.ColumnPitch < 0, typeof(CellModel), null);
            foreach (CellModel cell in matrix.Matrix.OfType<CellModel>())
            {
                cell.IsEnabled = ((matrixElementEntry.Row <= 0) || (cell.Row == matrixElementEntry.Row - 1))
                    && ((matrixElementEntry.Column <= 0) || (cell.Col == matrixElementEntry.Column - 1));
            }
            return matrix;
        }

        private static List<MatrixLocation> GetSelectedLocations(MatrixCellModel matrix)
        {
            return matrix.Matrix.OfType<CellModel>().Where((c) => c.IsSelected && c.IsEnabled).OrderBy((c) => c.SelectionPriority)
                .Select((c) => new MatrixLocation(c.Col, c.Row)).ToList();
        }
    }
}
