/*
 * Drives a dialog for picking matrix cells or lead frame slots drawn by a MatrixSelectionCanvas.
 * Two lists kept in the RunStorage under the name plus |Manual and |Random persist between
 * dialogs: the manual list collects earlier hand-picked cells and is shown as preselected, and the
 * random list is a pool that Randomise draws from. The caller may set NumberOfSlots to require an
 * exact count for OK and sets ClosedWithOk after the dialog. GetSelectedLocationStrings and
 * StoreLocationsInSubmatrices act only when ClosedWithOk is set; SaveSelectionInStorage does not
 * check it.
 */
using AutomationModel.Entries;
using AutomationModel.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelSelectMatrixCells : SimpleINotifyPropertyChangedImplementation
    {
        NestedMatrixStorage _nestedMatrixStorageManual;
        NestedMatrixStorage _nestedMatrixStorageRandom;
        string _windowTitle;
        bool _showSetNrOfLeadframeSlots;
        MatrixSelectionCanvas _matrixSelectionCanvas;
        string _currentHoverLocation;
        bool _allowRandomise;
        /// <summary>
        /// Cells chosen by the latest Randomise call; SaveSelectionInStorage leaves these out of
        /// the manual list.
        /// </summary>
        readonly List<string> _randomLocations = new List<string>();

        int _numberOfElements;
        bool _allowOK;

        #region Properties
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public bool ShowSetNrOfLeadframeSlots
        {
            get { return _showSetNrOfLeadframeSlots; }
            set
            {
                _showSetNrOfLeadframeSlots = value;
                OnPropertyChanged(nameof(ShowSetNrOfLeadframeSlots));
            }
        }

        public MatrixSelectionCanvas MatrixSelectionCanvas
        {
            get
            {
                return _matrixSelectionCanvas;
            }
            set
            {
                _matrixSelectionCanvas = value;
                OnPropertyChanged(nameof(MatrixSelectionCanvas));
            }
        }

        public IEnumerable<string> RowNumbers { get; private set; }

        public IEnumerable<string> ColumnNumbers { get; private set; }

        public string CurrentHoverLocation
        {
            get
            {
                return _currentHoverLocation;
            }

            set
            {
                _currentHoverLocation = value;
                OnPropertyChanged(nameof(CurrentHoverLocation));
            }
        }
        public bool AllowRandomise
        {
            get
            {
                return _allowRandomise;
            }

            set
            {
                _allowRandomise = value;
                OnPropertyChanged(nameof(AllowRandomise));
            }
        }

        /// <summary>
        /// Zero or less lets any number of selected cells enable OK, while a positive value
        /// requires exactly that many. Setting it raises no notification for itself but recomputes
        /// AllowOK.
        /// </summary>
        public int NumberOfSlots
        {
            get { return _numberOfElements; }
            set
            {
                _numberOfElements = value;
                UpdateAllowOK();
            }
        }

        public bool AllowOK
        {
            get
            {
                return _allowOK;
            }

            set
            {
                _allowOK = value;
                OnPropertyChanged(nameof(AllowOK));
            }
        }

        public bool ClosedWithOk { get; set; }
        #endregion

        /// <summary>
        /// The count is clamped to between 0 and the number of selectable cells, e.g. 10 requested
        /// with 6 selectable gives 6. Each pick comes from the persisted random pool via
        /// ShuffleStorage; when the pool is empty it is refilled with all selectable cells minus
        /// those already picked in this call.
        /// </summary>
        public void Randomise(int numberToSelect)
        {
            var selectableLocations = MatrixSelectionCanvas.GetAllSelectableLocations();

            _randomLocations.Clear();

            numberToSelect = Math.Max(0, Math.Min(numberToSelect, selectableLocations.Count));

            for (int i = 0; i < numberToSelect; i++)
            {
                //if all selected, start from scratch
                if (_nestedMatrixStorageRandom.Locations.Count == 0)
                {
                    _nestedMatrixStorageRandom.Locations.AddRange(selectableLocations);
                    _nestedMatrixStorageRandom.Locations.RemoveAll((string l) => _randomLocations.Contains(l));
                }

                _randomLocations.Add(_nestedMatrixStorageRandom.ShuffleStorage());
            }

            MatrixSelectionCanvas.SetSelectedLocationStrings(_randomLocations);
        }

        public ViewModelSelectMatrixCells(MatrixEntry matrixEntry, IEnumerable<string> selectableCells = null, string selectedCell = null)
        {
            // A non-blank Description is used for the title; otherwise the title falls back to
            // Name.
            var name = string.IsNullOrWhiteSpace(matrixEntry.Description) ? matrixEntry.Name : matrixEntry.Description;
            WindowTitle = "Select Matrix cells for " + name;

            // Storage is loaded only when no cell list is passed; with a given list both storage
            // fields stay null, so nothing is preselected from storage and the save and reset
            // methods do nothing.
            if (selectableCells == null)
            {
                InitialiseMatrixStorage(matrixEntry.GetRunStorage(), matrixEntry.Name);
            }

            // A negative pitch mirrors that axis of the canvas with a scale of -1, e.g. RowPitch
            // -2.5 flips rows vertically; columns map to x and rows to y.
            var scaleColumns = matrixEntry.ColumnPitch < 0 ? -1 : 1;
            var scaleRows = matrixEntry.RowPitch < 0 ? -1 : 1;

            MatrixSelectionCanvas = new MatrixSelectionCanvas(matrixEntry)
            {
                LayoutTransform = new ScaleTransform(scaleColumns, scaleRows),
            };
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;

            // Labels are 1-based, e.g. 3 rows give 1, 2, 3.
            RowNumbers = Enumerable.Range(1, matrixEntry.Rows).Select((r) => $"{r}");
            ColumnNumbers = Enumerable.Range(1, matrixEntry.Columns).Select((c) => $"{c}");

            InitialiseCanvas(selectableCells, selectedCell);
        }

        /// <summary>
        /// The lead frame variant chains to the private constructor, which sets the title and loads
        /// storage under Resources.Leadframe, and then builds a single-column canvas with the given
        /// number of slots.
        /// </summary>
        public ViewModelSelectMatrixCells(RunStorage runStorage, int slots) : this(runStorage)
        {
            MatrixSelectionCanvas = new MatrixSelectionCanvas(slots, Resources.Leadframe);
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;

            // Row labels count down, e.g. 4 slots give 4, 3, 2, 1.
            RowNumbers = Enumerable.Range(0, slots).Select((r) => $"{slots - r}");
            ColumnNumbers = new List<string>() { "1" };

            InitialiseCanvas();
        }

        /// <summary>
        /// Same as the slots overload, except that the canvas is built from the container entry and
        /// storage comes from that entry's run storage.
        /// </summary>
        public ViewModelSelectMatrixCells(AutomationContainerWithNameAndDescription leadframeEntry, int slots) : this(leadframeEntry.GetRunStorage())
        {
            MatrixSelectionCanvas = new MatrixSelectionCanvas(leadframeEntry, slots, Resources.Leadframe);
            MatrixSelectionCanvas.LocationSelected += MatrixSelectionCanvas_LocationSelected;

            RowNumbers = Enumerable.Range(0, slots).Select((r) => $"{slots - r}");
            ColumnNumbers = new List<string>() { "1" };

            InitialiseCanvas();
        }

        private ViewModelSelectMatrixCells(RunStorage runStorage)
        {
            WindowTitle = "Select lead frame slots";
            InitialiseMatrixStorage(runStorage, Resources.Leadframe);
        }

        private void MatrixSelectionCanvas_LocationSelected(object sender, EventArgs e)
        {
            UpdateAllowOK();
        }

        private void UpdateAllowOK()
        {
            // Example: with NumberOfSlots 3, OK is allowed only when exactly 3 cells are selected;
            // 2 or 4 disable it.
            AllowOK = NumberOfSlots <= 0 || MatrixSelectionCanvas.GetSelectedLocationStrings().Count == NumberOfSlots;
        }

        /// <summary>
        /// Call this after closing the dialog with OK
        /// </summary>
        /// Separated from GetSelectedLocationStrings to be able to use the canvas
        /// by itself without updating the blacklist
        public void SaveSelectionInStorage()
        {
            if (_nestedMatrixStorageManual != null)
            {
                // Randomly picked cells are excluded and duplicates are skipped, so only new
                // hand-picked cells are added. Cells deselected in the dialog stay in the list,
                // which only grows until ResetSelectionInStorage clears it.
                var selectedLocations = MatrixSelectionCanvas.GetSelectedLocationStrings().Where((l) => !_randomLocations.Contains(l)).ToList();
                foreach (var selectedLocation in selectedLocations)
                {
                    if (!_nestedMatrixStorageManual.Locations.Contains(selectedLocation))
                    {
                        _nestedMatrixStorageManual.Locations.Add(selectedLocation);
                    }
                }
            }
        }

        public void ResetSelectionInStorage()
        {
            if (_nestedMatrixStorageManual != null)
            {
                _nestedMatrixStorageManual.Locations.Clear();

                // Also clears the canvas selection so the display matches the emptied list.
                MatrixSelectionCanvas.SetSelectedLocationStrings(new List<string>());
            }
        }

        public void StoreLocationsInSubmatrices()
        {
            if (ClosedWithOk)
            {
                MatrixSelectionCanvas.StoreLocationsInSubmatrices();
            }
        }

        /// <summary>
        /// Get the strings describing the selected locations
        /// </summary>
        /// <returns></returns>
        public List<string> GetSelectedLocationStrings()
        {
            List<string> retVal = new List<string>();
            if (ClosedWithOk)
            {
                retVal.AddRange(MatrixSelectionCanvas.GetSelectedLocationStrings());
            }
            return retVal;
        }

        /// <summary>
        /// Copies the canvas's hover text into a bindable property; the handler is attached in
        /// InitialiseCanvas.
        /// </summary>
        private void MatrixSelectionCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CurrentHoverLocation = MatrixSelectionCanvas.CurrentHoverLocation;
        }

        private void InitialiseCanvas(IEnumerable<string> selectableCells = null, string selectedCell = null)
        {
            MatrixSelectionCanvas.Initialise(selectableCells, selectedCell);

            // mark previously selected cells
            if (_nestedMatrixStorageManual != null)
            {
                // Stored cells are applied after Initialise, on top of any selectedCell passed in.
                MatrixSelectionCanvas.SetSelectedLocationStrings(_nestedMatrixStorageManual.Locations);
            }

            MatrixSelectionCanvas.MouseMove += MatrixSelectionCanvas_MouseMove;
        }

        private void InitialiseMatrixStorage(RunStorage runStorage, string name)
        {
            // The suffixes keep the two lists apart for one matrix name, e.g. a matrix named M
            // uses M|Manual and M|Random.
            _nestedMatrixStorageManual = runStorage.GetStorageForNestedMatrices(name + "|Manual");
            _nestedMatrixStorageRandom = runStorage.GetStorageForNestedMatrices(name + "|Random");
        }
    }
}
