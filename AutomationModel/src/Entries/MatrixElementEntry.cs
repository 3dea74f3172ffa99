/*
 * Defines an automation entry that points, by Name, at a MatrixEntry and decides which of its
 * cells a run visits. Row and Column hold either a 1-based cell index or a MatrixSelectionMode
 * value. GetLocationsToTest turns them into 0-based MatrixLocation lists, using a MatrixStorage in
 * the run storage for random picks, a dialog for selection during a run, or cells pushed in
 * through SetRemoteControlledLocation. Chosen cells are kept per parent cell, keyed by
 * GetParent().GetCurrentCellAndMatrixPostfix(), so an element nested inside another matrix keeps a
 * separate list for each outer cell. GetNrOfRepeats gives the number of chosen cells, and
 * SetCurrentRepeatNr takes a 1-based number into that list, moves to safe Z height, makes the cell
 * active in the matrix and moves its sample definitions to it. The matrix is resolved on first
 * use, and its property and collection changes are forwarded to this entry's listeners.
 */
namespace AutomationModel.Entries
{
    using Helpers;
    using Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
    using ViewModels;
    using Views;
    using WELRORA.CondorSigma;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.Wpf.MVVM;

    /// <summary>
    /// Acts as a container reference without owning entries: adding is refused, and offsets,
    /// fiducials, start position and the entries to run all come from the referenced matrix.
    /// </summary>
    [Serializable]
    public class MatrixElementEntry : AutomationEntry, IAmContainerReference, IHaveOffset, IShouldPrepareLocations
    {
        public MatrixElementEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.MatrixElement;
        }

        /// <summary>
        /// Cells pushed in by a remote host, keyed by the prefix of outer cells built in
        /// SetRemoteControlledLocation; the empty key holds cells that arrived with no other-named
        /// triple before them.
        /// </summary>
        private readonly Dictionary<string, List<MatrixLocation>> RemoteLocationsPerParentCell = new Dictionary<string, List<MatrixLocation>>();
        /// <summary>
        /// Cells chosen for this element, one list per parent cell key; ResetLocations clears every
        /// key whenever Row or Column changes.
        /// </summary>
        private readonly Dictionary<string, List<MatrixLocation>> LocationsPerParentCell = new Dictionary<string, List<MatrixLocation>>();

        /// <summary>
        /// 0-based index into the list from GetLocationsToTest, set from the 1-based repeat number.
        /// </summary>
        private int _location;
        /// <summary>
        /// Both selectors start at 1, so a new element selects the first cell, (0,0) after the
        /// 1-based to 0-based conversion.
        /// </summary>
        private int _column = 1;
        private int _row = 1;

        private MatrixEntry _matrix;
        private string _name;
        private bool _offsetMatrix;
        private bool _sequential;
        /// <summary>
        /// Raised with the new list when Locations is assigned and when a new remote cell is added;
        /// AddMatrixLocation does not raise it.
        /// </summary>
        public event EventHandler<List<MatrixLocation>> LocationsChanged;

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Only a sequential element runs the matrix from Execute, looking it up by Name each
            // time; otherwise Execute does nothing.
            if (this.Sequential)
            {
                MatrixEntry matrix = this.GetMatrix(this.Name);
                if (matrix != null)
                {
                    matrix.Execute(indexedentry, useSafeZHeight);
                }
            }
        }

        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Matrix_element; }
        }

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // Positions are computed by the referenced matrix; without a matrix the position
            // passes through unchanged.
            if (this.Matrix != null)
            {
                return this.Matrix.CalculatePosition(poswithisrelative, fiducialposition, calculatedstartpos);
            }

            return CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
        }

        /// <summary>
        /// Three results: the remote list for the current parent cell, a fresh empty list when
        /// remote cells exist only for other parent cells, or null when none were received;
        /// GetLocationsToTest and PrepareLocations read null as no remote cells at all.
        /// </summary>
        [XmlIgnore]
        public List<MatrixLocation> RemoteLocations =>
            RemoteLocationsPerParentCell.ContainsKey(GetParent().GetCurrentCellAndMatrixPostfix())
            ? RemoteLocationsPerParentCell[GetParent().GetCurrentCellAndMatrixPostfix()]
            : RemoteLocationsPerParentCell.Keys.Count > 0 ? new List<MatrixLocation>() : null;

        [XmlIgnore]
        public List<MatrixLocation> Locations
        {
            // Same three-way result as RemoteLocations; the empty list for an unknown parent cell
            // is not stored, so items added to it are lost.
            get => LocationsPerParentCell.ContainsKey(GetParent().GetCurrentCellAndMatrixPostfix())
                ? LocationsPerParentCell[GetParent().GetCurrentCellAndMatrixPostfix()]
                : LocationsPerParentCell.Keys.Count > 0 ? new List<MatrixLocation>() : null;
            set
            {
                // Stores under the current parent cell key, replacing any earlier list, and passes
                // the same list instance to LocationsChanged.
                LocationsPerParentCell[GetParent().GetCurrentCellAndMatrixPostfix()] = value;
                LocationsChanged?.Invoke(this, value);
            }
        }

        public override string ToString()
        {
            // Row and Column go through the same converter the selector lists use for mode values.
            MatrixElementNrToString converter = new MatrixElementNrToString();
            object column = converter.Convert(this.Column, typeof(string), null, CultureInfo.InvariantCulture);
            object row = converter.Convert(this.Row, typeof(string), null, CultureInfo.InvariantCulture);

            return $"Matrix element entry, Name: {this.Name}, X: {column}, Y: {row}";
        }

        [XmlIgnore]
        public MatrixEntry Matrix
        {
            get
            {
                // While the name matches no matrix, every access retries the lookup and returns
                // null.
                if (this._matrix == null)
                {
                    this.SetMatrix();
                }
                return this._matrix;
            }
        }

        [XmlIgnore]
        public string Description
        {
            get
            {
                if (this._matrix == null)
                {
                    this.SetMatrix();
                }

                return this._matrix?.Description;
            }
        }

        [XmlIgnore]
        public bool OffsetMatrixEnabled
        {
            get
            {
                // Reports false when no matrix is found, so the offset option is shown as
                // unavailable in that case.
                if (this._matrix == null)
                {
                    this.SetMatrix();
                    if (this._matrix == null)
                    {
                        return false;
                    }
                }
                return this._matrix.OffsetMatrix;
            }
        }

        [XmlIgnore]
        public bool ExecuteAll
        {
            get
            {
                // Execute-all needs both selectors set to it, while the modes below apply as soon
                // as either Row or Column holds them.
                return this.Row == MatrixSelectionMode.ExecuteAll && this.Column == MatrixSelectionMode.ExecuteAll;
            }
        }

        [XmlIgnore]
        public bool Random
        {
            get
            {
                return this.Row == MatrixSelectionMode.Random || this.Column == MatrixSelectionMode.Random;
            }
        }

        [XmlIgnore]
        public bool SelectDuringRun
        {
            get
            {
                return this.Row == MatrixSelectionMode.SelectDuringRun || this.Column == MatrixSelectionMode.SelectDuringRun;
            }
        }

        [XmlIgnore]
        public bool RandomInParent
        {
            get
            {
                return this.Row == MatrixSelectionMode.RandomInParent || this.Column == MatrixSelectionMode.RandomInParent;
            }
        }

        [XmlIgnore]
        public bool SetRemotely
        {
            get
            {
                return this.Row == MatrixSelectionMode.SetRemotely || this.Column == MatrixSelectionMode.SetRemotely;
            }
        }

        [XmlIgnore]
        public List<AutomationEntry> AutomationEntries
        {
            get
            {
                // Null when no matrix is found; otherwise the matrix's own list, which also
                // supplies the sample definitions used below.
                return this.Matrix?.AutomationEntries;
            }
        }

        public override int CountEntries()
        {
            // First check that we have locations defined for matrix elements.
            if (Locations == null)
            {
                return 1;
            }

            // Operator precedence makes this (1 + matrixCount * Locations.Count) ?? 0: with 5
            // entries in the matrix and 3 locations it gives 16, and when no matrix has this Name
            // the lifted sum is null and the result is 0.
            return 1 + (GetMatrix(Name)?.CountEntries() * Locations.Count) ?? 0;
        }

        public override FiducialPosition GetFiducialPosition(String name)
        {
            if (name == null)
            {
                return null;
            }

            // Fiducials are looked up in the referenced matrix; a null name or a missing matrix
            // gives null.
            if (Matrix != null)
            {
                return Matrix.GetFiducialPosition(name);
            }

            return null;
        }

        public AutomationEntryContainer GetContainer()
        {
            return null;
        }

        public bool SupportsAdd()
        {
            return false;
        }

        public bool IsFiducial()
        {
            return false;
        }

        public void PrepareContainer(Position pos)
        {
        }

        public int GetNrOfRepeats()
        {
            // Enabled AskMatrixLocationsEntry entries found from the automation root decide which
            // count applies.
            var selectLeadframeMatrixLocationsEntries = ((AutomationEntryContainer)GetAutomation()).GetEntriesOfType<AskMatrixLocationsEntry>().Where(e => !e.IsDisabled).ToList();

            if (SelectDuringRun && selectLeadframeMatrixLocationsEntries.Count > 0)
            {
                // In this case the locations are common for each leadframe, so we can return the number of preset locations.
                return Locations?.Count ?? 0;
            }

            // Otherwise counts the cells GetLocationsToTest builds without opening the selection
            // dialog, which also stores them in Locations; a null result counts as 0.
            return GetLocationsToTest(false)?.Count ?? 0;
        }

        public bool EndRepeatingExecution()
        {
            return false;
        }

        public virtual String SetCurrentRepeatNr(int repeatNr)
        {
            // repeatNr is 1-based, so repeat 3 reads locs[2].
            this._location = repeatNr - 1;
            RunSettings runSettings = this.GetActiveRunSettings();
            var tester = this.GetTester();

            // The list is fetched again here; GetLocationsToTest returns the stored list when a
            // selector is below zero and its cells are valid, and otherwise rebuilds it from Row,
            // Column and the matrix storage.
            var locs = GetLocationsToTest(false);
            if (locs != null && locs.Count > this._location)
            {
                MatrixLocation location = locs[this._location];
                {
                    TesterServices.GotoSafeZHeight(tester, runSettings, Matrix.EasyAutomation);
                    Matrix.SetCurrentActiveCell(location.X, location.Y);

                    var sampleDefinitions = Matrix?.AutomationEntries.OfType<SetSampleDefinitionEntry>();
                    foreach (var sampleDefinition in sampleDefinitions)
                    {
                        // Make sample definition location in sync with the Matrix location.
                        sampleDefinition.GetSampleDefinitionForSampleDefinitionEntry().SetLocation(location.X, location.Y);
                    }

                    // The matrix's active row and column are 0-based, so 1 is added for the
                    // message; null is returned when the repeat number is past the end of the
                    // list.
                    return $"Matrix: ({this.Name}), Current cell x: {this.Matrix.CurrentActiveColumn + 1}, y: {this.Matrix.CurrentActiveRow + 1}";
                }
            }

            return null;
        }

        public void ResetRepeatNr()
        {
            // Only the index is reset; stored and remote locations are kept.
            this._location = 0; 
        } 

        public Position GetStartPosition()
        {
            return Matrix?.GetStartPosition();
        }

        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
        {
            // Adding is refused with -1; the entries run for each cell belong to the referenced
            // matrix.
            return -1;
        }

        public void PrepareImageProcessing()
        {
        }

        public void ExecuteImageProcessing(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool preparelocations = false, bool includetestimageprocessing = true)
        {
            // Image processing is handed to the parent of the indexed entry, with this entry's
            // flags passed through.
            indexedentry.Parent.ExecuteImageProcessing(useSafeZHeight, true, preparelocations, includetestimageprocessing);
        }

        public void LoadContainerLists()
        {
        }

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException a)
        {
            return false;
        }

        public List<MatrixLocation> PrepareLocations(bool onlyMatrices)
        {
            Utils45.LogFunctionCall(this, "PrepareLocations");
            // When remote cells exist or remote mode is selected, no local selection is made: the
            // remote list, or an empty one when nothing has arrived, is returned.
            if (this.RemoteLocations != null || this.SetRemotely)
            {
                return this.RemoteLocations ?? new List<MatrixLocation>();
            }

            List<MatrixLocation> result = new List<MatrixLocation>();
            // Passing true lets GetLocationsToTest open the matrix selection dialog for
            // select-during-run elements.
            var locationsToTest = this.GetLocationsToTest(true);
            if (locationsToTest != null && locationsToTest.Count > 0)
            {
                if (onlyMatrices)
                {
                    // Set the locations of the sample definitions according the locations of the Matrix element.
                    // This needs to be done so the locations are correct when next to the matrix locations, also locations from other entries are inspecting the locations.
                    foreach (var location in locationsToTest)
                    {
                        // Each cell is made active in turn; only the last stays active until the
                        // reset below.
                        this.Matrix.SetCurrentActiveCell(location.X, location.Y);
                    }

                    SetSampleDefinitionsInMatrix(locationsToTest);
                }
                // After we set them all, we set it back
                Matrix.SetCurrentActiveCell(0, 0);   // Reset to default. Otherwise we can end up in the wrong location during run.

                // The caller gets a new list, so adding or removing items does not change the
                // stored Locations.
                result.AddRange(locationsToTest);
            }

            return result;
        }

        private void SetSampleDefinitionsInMatrix(IList<MatrixLocation> locations)
        {
            if (locations == null || locations.Count == 0)
            {
                return;
            }

            var matrix = Matrix;

            if (matrix == null)
            {
                return;
            }

            var sampleDefinitions = matrix?.AutomationEntries.OfType<SetSampleDefinitionEntry>();

            if (sampleDefinitions == null)
            {
                return;
            }

            // For every cell, each sample definition entry is labelled with the matrix name and
            // the 1-based cell, has its form's prefilled values reset to an empty map when it has
            // a form number, and is then moved to the cell; with cells (0,0) and (2,1) the labels
            // read X: 1, Y: 1 and then X: 3, Y: 2, and the last cell wins.
            foreach (var location in locations)
            {
                foreach (var sampleDefinitionEntry in sampleDefinitions)
                {
                    var sampleDefinition = sampleDefinitionEntry.GetSampleDefinitionForSampleDefinitionEntry();
                    sampleDefinition.SampleDefinitionInformation = $"Matrix: [{matrix.Name}], X: {location.X + 1}, Y: {location.Y + 1}";

                    if (sampleDefinition.FormNr != null)
                    {
                        var formNr = sampleDefinition.FormNr.GetValueOrDefault();
                        AutomationServices.SetPrefilledFormValues(formNr, new Dictionary<int, int>());
                    }

                    // Set the location so that the data in the form will be properly set.
                    sampleDefinitionEntry.SetSampleDefinition(location.X, location.Y);
                }
            }
        }

        public void ResetLocations()
        {
            // Does nothing when no lists are stored, leaving the matrix's active cell alone;
            // remote lists are not touched here.
            if (LocationsPerParentCell.Count > 0)
            {
                LocationsPerParentCell.Clear();
                // and direct the related Matrix back to location 0,0.
                Matrix?.SetCurrentActiveCell(0, 0); 
            }
        }

        /// <summary>
        /// Re-raises the referenced matrix's collection changes, wired in SetMatrix, with the
        /// matrix as sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemsSource
        {
            // Both selector lists are built as a new dictionary on every read.
            get { return GetRowColumnSelectors(); }
        }

        [XmlIgnore]
        public Dictionary<int, string> RowElementsItemsSource
        {
            get { return GetRowColumnSelectors(); }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Changing the name does not clear the cached matrix, so Matrix keeps the one
                // resolved earlier.
                this._name = value;
                OnPropertyChanged();
            }
        }

        public int Column
        {
            get
            {
                return this._column;
            }
            set
            {
                // Only a real change notifies and syncs the other selector.
                if (this._column != value)
                {
                    this._column = value;
                    OnPropertyChanged();

                    SyncRowColumnsPropertiesWhenRemoteIsSelected(value);
                }
            }
        }

        public virtual int Row
        {
            get
            {
                return this._row;
            }
            set
            {
                if (this._row != value)
                {
                    this._row = value;
                    OnPropertyChanged();

                    SyncRowColumnsPropertiesWhenRemoteIsSelected(value);
                }
            }
        }

        public bool OffsetMatrix
        {
            get
            {
                return this._offsetMatrix;
            }
            set
            {
                if (this._offsetMatrix != value)
                {
                    this._offsetMatrix = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Sequential
        {
            get
            {
                return this._sequential;
            }
            set
            {
                if (this._sequential != value)
                {
                    this._sequential = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// When remote controlled is choosen, we want to set the value of row and column to -4 as well.
        /// When Row/Column are changed in the interface it should be reflected in each other. 
        /// </summary>
        /// <param name="setValue"></param>
        private void SyncRowColumnsPropertiesWhenRemoteIsSelected(int setValue)
        {
            // Remote mode is all-or-nothing: picking it on either selector forces both, and
            // leaving it on one moves the other to the same value, e.g. Row set to 3 while Column
            // is remote gives Row 3 and Column 3.
            if (setValue == MatrixSelectionMode.SetRemotely)
            {
                if (this._row != MatrixSelectionMode.SetRemotely)
                {
                    this._row = MatrixSelectionMode.SetRemotely;
                    OnPropertyChanged("Row");
                }
                if (this._column != MatrixSelectionMode.SetRemotely)
                {
                    this._column = MatrixSelectionMode.SetRemotely;
                    OnPropertyChanged("Column");
                }
            }
            else
            {
                if (this._row == MatrixSelectionMode.SetRemotely)
                {
                    this._row = setValue;
                    OnPropertyChanged("Row");
                }
                if (this._column == MatrixSelectionMode.SetRemotely)
                {
                    this._column = setValue;
                    OnPropertyChanged("Column");
                }
            }
            // Every selector change drops the stored cells for all parent cells, since they were
            // built from the old selectors.
            this.ResetLocations();
        }

        private IList<MatrixLocation> GetLocationsToTest(bool allowMatrixSelection)
        {
            // Remote cells take precedence over Row and Column: they are copied into Locations for
            // the current parent cell and returned.
            if (this.RemoteLocations != null)
            {
                this.Locations = this.RemoteLocations;
                return this.Locations;
            }
            else if (this.SetRemotely)
            {
                // Remote mode without received cells yields no cells; GetNrOfRepeats counts this
                // as 0 and SetCurrentRepeatNr returns null.
                return null;
            }

            // The matrix is told whether to use its offset variant before any cell is computed.
            Matrix.SelectOffsetMatrix = OffsetMatrix;

            // With a selector below zero, a list already stored for this parent cell is reused
            // when all its cells have non-negative coordinates, so earlier random or dialog
            // choices hold for that parent cell; the ContainsKey check skips the unsaved empty
            // list Locations returns for unknown cells.
            if ((this.Row < 0 || this.Column < 0) && this.Locations != null && LocationsPerParentCell.ContainsKey(GetParent().GetCurrentCellAndMatrixPostfix()))
            {
                if (this.Locations.All(l => l.X >= 0 && l.Y >= 0))
                {
                    return this.Locations;
                }
            }

            // Random picks draw on one MatrixStorage per matrix name in the run storage, created
            // and registered on first use; without run storage a new one is used only for this
            // call.
            var storage = this.GetRunStorage()?.GetStorageForMatrix(this.Name);

            if (storage == null)
            {
                storage = new MatrixStorage
                {
                    MatrixName = this.Name,
                    RandomizedCols = new List<int>(),
                    RandomizedRows = new List<int>()
                };
                var runStorage = GetRunStorage();
                if (runStorage != null)
                {
                    runStorage.MatrixStorage = runStorage.MatrixStorage ?? new List<MatrixStorage>();
                    runStorage?.MatrixStorage.Add(storage);
                }
            }
            else
            {
                // Indices outside the matrix are dropped from an existing storage, e.g. rows 4 and
                // -1 in a 4-row matrix.
                this.VerifyMatrixStorage(storage);
            }

            // Empty index pools are refilled with 0..NrColumns-1 and 0..NrRows-1.
            this.SyncColStorage(storage);
            this.SyncRowStorage(storage);

            List<MatrixLocation> cells = new List<MatrixLocation>();
            
            if (this.ExecuteAll)
            {

                // Execute-all walks column by column: 2 columns and 3 rows give (0,0), (0,1),
                // (0,2), (1,0), (1,1), (1,2).
                for (int i = 0; i < this.Matrix.NrColumns; i++)
                {
                    for (int j = 0; j < this.Matrix.NrRows; j++)
                    {
                        cells.Add(new MatrixLocation(i, j));
                    }
                }
            }
            else
            {
                // Leave Random in parent until last.

                var parentmatrixelements = this.Matrix.GetSubmatrixElements();

                // If any 'random in parent' element whose direct parent element (second-to-last in
                // its ancestor chain) is this one has no cells yet, the nested randomisation runs
                // now and this element returns its stored Locations without building cells.
                if (parentmatrixelements.Where(e => e.RandomInParent && e.GetAncestorElements()[e.GetAncestorElements().Count - 2] == this).Any(e => e.Locations == null))
                {
                    // All are now selected, so select them in the correct order. 

                    var parentelement = parentmatrixelements.LastOrDefault(e => e.RandomInParent);

                    while (parentelement != null)
                    {
                        parentelement.RandomiseInParent();
                        // Starts from the last 'random in parent' element and then keeps taking
                        // the last one that has no stored lists.
                        parentelement = parentmatrixelements.LastOrDefault(e => e.RandomInParent && e.LocationsPerParentCell.Count == 0);
                    }

                    return this.Locations;
                }

                var row = this.Row;
                var col = this.Column;

                // 'Random in parent' elements not selected during run build no cells here, so they
                // store an empty list below.
                if (!this.RandomInParent || this.SelectDuringRun)
                {
                    if (this.Row == MatrixSelectionMode.Random && this.Column == MatrixSelectionMode.Random)
                    {
                        // With both selectors random, one cell is taken from the shuffled pools,
                        // already 0-based.
                        cells.Add(new MatrixLocation(storage.ShuffleColStorage(), storage.ShuffleRowStorage()));
                    }
                    else 
                    {
                        if (this.Row == MatrixSelectionMode.Random)
                        {
                            // A single random selector is turned into a 1-based value so it joins
                            // the common path: pool index 2 becomes row 3 and then cell row 2.
                            row = storage.ShuffleRowStorage() + 1;
                        }
                        else if (this.Column == MatrixSelectionMode.Random)
                        {
                            col = storage.ShuffleColStorage() + 1;
                        }

                        // 0 on a selector means the whole line: Row 2, Column 0 on a 4-column
                        // matrix gives (0,1), (1,1), (2,1), (3,1).
                        if (col == 0)
                        {
                            //All columns
                            for (int iCurrentColumnIndex = 0; iCurrentColumnIndex < this.Matrix.NrColumns; iCurrentColumnIndex++)
                            {
                                cells.Add(new MatrixLocation(iCurrentColumnIndex, row - 1));
                            }
                        }
                        else if (row == 0)
                        {
                            //All rows
                            for (int iCurrentRowIndex = 0; iCurrentRowIndex < this.Matrix.NrRows; iCurrentRowIndex++)
                            {
                                cells.Add(new MatrixLocation(col - 1, iCurrentRowIndex));
                            }
                        }
                        else if (row != -2 && col != -2)
                        {
                            // Any other pair adds one cell unless either selector is -2; Row 3,
                            // Column 5 gives (4,2).
                            cells.Add(new MatrixLocation(col - 1, row - 1));
                        }

                        // With the dialog allowed, the cells built above are not stored: the
                        // dialog gets this element through its view model, and the result is
                        // whatever Locations holds for the current parent cell after the Invoke
                        // call.
                        if (this.SelectDuringRun && allowMatrixSelection)
                        {
                            // This one needs to pop-up at the right moment. So we need to pop-up the correct window on the ui thread.
                            WpfControlExtensions.Invoke(new Action(() =>
                            {
                                try
                                {
                                    // Open matrix selector form
                                    var viewmodel = new ViewModelMatrixSelector();
                                    viewmodel.SetupMatrix(this);
                                    UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowMatrixSelection { DataContext = viewmodel });
                                }
                                catch (Exception ex)
                                {
                                    Utils.HandleException(ex);
                                }
                            }));

                            return this.Locations;
                        }
                    }
                }
            }

            // Stores the result for the current parent cell, which raises LocationsChanged.
            this.Locations = cells;
            return cells;
        }

        // this randomisation needs to be done in the right order, so we select the randomisation corresponding to each of the random entries based on the parent configuration. 
        public void RandomiseInParent()
        {
            var randomiser = new NestedMatrixRandomiser(this);
            randomiser.Randomise();
        }

        /// <summary>
        /// Returns the chain from the topmost ancestor element down to this one: for A (Random)
        /// using a matrix that holds B ('random in parent'), whose matrix holds C ('random in
        /// parent'), C gets [A, B, C], so index Count-2 is always the direct parent element.
        /// </summary>
        public List<MatrixElementEntry> GetAncestorElements()
        {
            List<MatrixElementEntry> result = new List<MatrixElementEntry>();
            var parentmatrixelements = this.GetParentMatrixElements();
            // Climbs while the highest element found so far is 'random in parent'; an empty parent
            // list makes the index below throw, so every step needs one parent element.
            while (result.Count == 0 || result[0].RandomInParent)
            {
                if (parentmatrixelements.Count > 1)
                {
                    throw new RunAutomationException("Use Matrix entries with 'Random in parent' may only have one parent Use Matrix entry.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
                }

                result.Insert(0, parentmatrixelements[0]);
                parentmatrixelements = parentmatrixelements[0].GetParentMatrixElements();
            }

            // The topmost element must be Random on Row or Column, and no ancestor may select
            // during run; otherwise the run stops with RunAutomationException.
            if (result[0].Row != MatrixSelectionMode.Random && result[0].Column != MatrixSelectionMode.Random)
            {
                throw new RunAutomationException("Use Matrix entries with 'Random in parent' should have a parent with 'Random' or 'Random in parent'.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            if (result.Any(a => a.SelectDuringRun))
            {
                throw new RunAutomationException("Use Matrix entries with 'Random in parent' may not have 'Select during run' in the parent.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            result.Add(this);
            return result;
        }

        private List<MatrixElementEntry> GetParentMatrixElements()
        {
            // Finds the nearest enclosing MatrixEntry, then returns the elements in that matrix's
            // parent that use its name; an element outside any matrix gets an empty list.
            var container = this.Parent;

            while (container != null && !(container is MatrixEntry))
            {
                container = container.GetParent();
            }

            var result = new List<MatrixElementEntry>();
            if (container is MatrixEntry parentMatrix)
            {
                result.AddRange(parentMatrix.GetParent().GetEntriesOfType<MatrixElementEntry>().Where(e => e.Name == parentMatrix.Name));
            }

            return result;
        }

        private void SetMatrix()
        {
            // Handlers are attached only when a matrix is found; because the getters call this
            // only while _matrix is null, they are attached once per resolved matrix.
            this._matrix = this.GetMatrix(this.Name);
            if (this._matrix != null)
            {
                this._matrix.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Description")
                    {
                        OnPropertyChanged("Description");
                    }
                    if (e.PropertyName == "OffsetMatrix")
                    {
                        // When the matrix turns its offset option off, this element's own option
                        // is cleared to match.
                        if (!this._matrix.OffsetMatrix && OffsetMatrix)
                        {
                            OffsetMatrix = false;
                        }
                        OnPropertyChanged("OffsetMatrixEnabled");
                    }
                };
                this._matrix.CollectionChanged += (s, e) =>
                {
                    this.CollectionChanged?.Invoke(s, e);
                };
            }
        }

        internal void VerifyMatrixStorage(MatrixStorage matrixStorage)
        {
            matrixStorage?.RandomizedRows?.RemoveAll(r => r >= Matrix.NrRows || r < 0);
            matrixStorage?.RandomizedCols?.RemoveAll(c => c >= Matrix.NrColumns || c < 0);
        }

        internal void SyncRowStorage(MatrixStorage matrixStorage)
        {
            // Filled only when empty; a partly used pool is kept as is.
            var rows = matrixStorage.RandomizedRows;
            if (rows.Count == 0)
            {
                for (int i = 0; i < Matrix.NrRows; i++)
                {
                    rows.Add(i);
                }
            }
        }

        internal void SyncColStorage(MatrixStorage matrixStorage)
        {
            var cols = matrixStorage.RandomizedCols;
            if (cols.Count == 0)
            {
                for (int i = 0; i < Matrix.NrColumns; i++)
                {
                    cols.Add(i);
                }
            }
        }

        public Position GetOffset()
        {
            // Never returns null: without a matrix that implements IHaveOffset a new Position is
            // returned.
            var offset = (this.Matrix as IHaveOffset)?.GetOffset();
            if (offset == null)
            {
                offset = new Position();
            }
            return offset;
        }

        public Position GetMaxOffset()
        {
            var offset = (this.Matrix as IHaveOffset)?.GetMaxOffset();
            if (offset == null)
            {
                offset = new Position();
            }
            return offset;
        }

        public override void ResetRemoteControlledLocations()
        {
            // Once cleared, RemoteLocations is null again and Row and Column selection takes over
            // unless remote mode is set.
            this.RemoteLocationsPerParentCell.Clear();
        }

        public override void SetRemoteControlledLocation(string location)
        {

            // The message is read as name|x|y triples: triples for other names build the parent
            // key as 'name|x|y|' pieces, and triples for this name add the cell under the key
            // built so far; 'Outer|1|2|Inner|0|3' sent to an element named Inner stores (0,3)
            // under 'Outer|1|2|'.
            string parentmatrixstring = "";
            string[] parts = location.Split('|');
            // One or two trailing parts that do not form a whole triple are ignored; a triple
            // whose x or y is not an integer is skipped and adds nothing to the key.
            for (int i = 0; i < (parts.Length - 2); i = i + 3)
            {
                if (int.TryParse(parts[i + 1], out int x) && int.TryParse(parts[i + 2], out int y))
                {
                    if (parts[i] == this.Name)
                    {
                        // RemoteLocations finds this list only when
                        // GetParent().GetCurrentCellAndMatrixPostfix() equals the key built here.
                        if (!RemoteLocationsPerParentCell.ContainsKey(parentmatrixstring))
                        {
                            RemoteLocationsPerParentCell[parentmatrixstring] = new List<MatrixLocation>();
                        }

                        MatrixLocation matrixLocation = new MatrixLocation(x, y);

                        // Duplicate cells are dropped, and listeners are told only when a cell is
                        // actually added.
                        if (!RemoteLocationsPerParentCell[parentmatrixstring].Any(ml => ml.Equals(matrixLocation)))
                        {
                            RemoteLocationsPerParentCell[parentmatrixstring].Add(matrixLocation);
                            this.LocationsChanged?.Invoke(this, RemoteLocationsPerParentCell[parentmatrixstring]);
                        }
                    }
                    else
                    {
                        parentmatrixstring = $"{parentmatrixstring + parts[i]}|{parts[i + 1]}|{parts[i + 2]}|";
                    }
                }
            }
        }

        internal void AddMatrixLocation(string parent, MatrixLocation location)
        {
            // A null parent maps to the empty key; cells are appended, duplicates included, and
            // LocationsChanged is not raised.
            parent = parent == null ? string.Empty : parent;
            if (this.LocationsPerParentCell.TryGetValue(parent, out List<MatrixLocation> value))
            {
                value.Add(location);
            }
            else
            {
                this.LocationsPerParentCell.Add(parent, new List<MatrixLocation> { location });
            }
        }
         
        private Dictionary<int, string> GetRowColumnSelectors()
        {
            MatrixElementNrToString matrixElementNrToString = new MatrixElementNrToString();
            // The mode entries -4, -2, -3, -1 and 0 get their text from the converter, followed by
            // manual indices 1 to 100 shown as plain numbers.
            Dictionary<int, string> selectors = new Dictionary<int, string>
            {
                { -4, matrixElementNrToString.Convert(-4, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -2, matrixElementNrToString.Convert(-2, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -3, matrixElementNrToString.Convert(-3, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { -1, matrixElementNrToString.Convert(-1, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
                { 0, matrixElementNrToString.Convert(0, typeof(string), null, CultureInfo.InvariantCulture).ToString() },
            };
            // Manual
            for (int i = 1; i <= 100; i++)
            {
                selectors.Add(i, $"{i}");
            }

            return selectors;
        }
        public override bool RemoteHostDefinesMatrixElementsToTest()
        {
            // Remote mode on either selector is reported as the host defining the cells.
            return this.SetRemotely;
        }
    }
}
