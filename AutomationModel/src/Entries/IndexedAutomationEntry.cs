/*
 * Wraps one automation entry (Item) as a node in a numbered tree. It gives the node a path index
 * such as "0,2,1" and UI state (selection, brushes, expansion, disabled, fiducial-OK) that raises
 * change notifications for binding. Index paths are copied from a static cursor that each
 * SequentialAdd call moves, so nodes must be built in tree order. Refresh and Action first call
 * Prepare, which checks the active sensor against the nearest SensorEntry and asks whether a
 * detect-surface step is required. Execute and CountEntries consult ShouldExecute, which compares
 * zero-padded index paths with the run's start index to decide whether a step belongs to a run
 * started partway through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Linq.Expressions;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.CondorSigma;
using WELRORA.Wpf.MVVM;
using System.ComponentModel.Design.Serialization;
using System.Windows.Interop;
using AutomationModel.Helpers;
using AutomationModel.Services;
using AutomationModel.ViewModels;
using System.Globalization;
using Point = System.Windows.Point;

namespace AutomationModel.Entries
{
    public class IndexedAutomationEntry : INotifyPropertyChanged, IDisposable, IEquatable<IndexedAutomationEntry>
    {
        #region Fields
        /// <summary>
        /// One cursor shared by every instance: it holds the path of the most recently added node.
        /// SetCurrent(int,int) moves it and SequentialAdd copies it, so any other add between two
        /// calls changes the numbering.
        /// </summary>
        private static List<int> _currentindex = new List<int>();  // public access not allowed

        /// <summary>
        /// This node's own path, one element per nesting level; the last element is the position
        /// within the parent container.
        /// </summary>
        private List<int> _index = new List<int>();
        private bool _isSelected;
        private bool _isMultiSelection;
        private bool _fiducialOK;
        private BaseXYVector _absoluteStartPoint;
        private BaseXYVector _absoluteEndPoint;
        #endregion

        #region Properties

        /// <summary>
        /// Each element is written with a leading comma and the first character is cut off, so
        /// [0,2,1] gives "0,2,1". A null or empty path yields null, not an empty string.
        /// </summary>
        public string Index
        {
            get
            {
                if (_index?.Count > 0)
                {
                    var retval = new StringBuilder();
                    foreach (var i in _index)
                    {
                        _ = retval.Append($",{i}");
                    }
                    if (retval.Length > 1)
                    {
                        return retval.ToString().Substring(1);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Also raises changes for both brush properties, because their getters read this flag.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BackGroundColor));
                    OnPropertyChanged(nameof(ForeGroundColor));
                }
            }
        }

        public bool IsMultiSelection
        {
            get => _isMultiSelection;
            set
            {
                if (_isMultiSelection != value)
                {
                    _isMultiSelection = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BackGroundColor));
                    OnPropertyChanged(nameof(ForeGroundColor));
                }
            }
        }

        /// <summary>
        /// The parent's FiducialOK decides the green shades, not this node's own flag. A
        /// container's FiducialOK setter pushes the value to each child, and each child's setter
        /// then raises BackGroundColor so the child's brush is re-read.
        /// </summary>
        public Brush BackGroundColor
        {
            get
            {
                var parent = this.Parent;
                if (parent != null && parent.FiducialOK)
                {
                    if (IsSelected || IsMultiSelection)
                    {
                        return Brushes.LimeGreen;
                    }
                    else
                    {
                        return Brushes.LightGreen;
                    }
                }
                else if (IsSelected || IsMultiSelection)
                {
                    return Brushes.LightGray;
                }
                else
                {
                    return Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// A selected node is red whether or not multi-selection is set. Otherwise the text is
        /// white under multi-selection and black in all other cases.
        /// </summary>
        public Brush ForeGroundColor
        {
            get
            {
                if (IsMultiSelection)
                {
                    if (IsSelected)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.White;
                    }
                }
                else
                {
                    if (IsSelected)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// The state lives on Item, so with no Item this reads false and the setter does nothing.
        /// </summary>
        public bool Expanded
        {
            get => Item?.IsExpanded == true;
            set
            {
                if (Item != null && Item.IsExpanded != value)
                {
                    Item.IsExpanded = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A node with no Item counts as disabled. A change on a container cascades to its
        /// children, and each child that is itself a container cascades again, so the whole subtree
        /// follows. Nothing cascades when the value is unchanged.
        /// </summary>
        public bool IsDisabled
        {
            get => Item == null || Item.IsDisabled;
            set
            {
                if (Item != null && Item.IsDisabled != value)
                {
                    Item.IsDisabled = value;
                    OnPropertyChanged();
                    if (this is IndexedAutomationEntryContainer me)
                    {
                        PropagateIsDisabled(me, value);
                    }
                }
            }
        }

        /// <summary>
        /// Stored on the node itself rather than on Item. On a container the value is pushed down
        /// the subtree the same way IsDisabled is.
        /// </summary>
        public bool FiducialOK
        {
            get => _fiducialOK;
            set
            {
                if (_fiducialOK != value)
                {
                    _fiducialOK = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(BackGroundColor));
                    if (this is IndexedAutomationEntryContainer me)
                    {
                        PropagateFiducialOK(me, value);
                    }
                }
            }
        }


        /// <summary>
        /// False at position 0 within the parent, or when Item, Parent or the path is missing.
        /// </summary>
        public bool IsMoveUpEnabled
        {
            get
            {
                if (Item != null && Parent != null && _index != null && _index.Count > 0 && _index[_index.Count - 1] != 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// False for the last position in the parent's TreeViewContainerItems. Example: with three
        /// items, a node at "1,2" has 2 == 3 - 1, so moving down is disabled.
        /// </summary>
        public bool IsMoveDownEnabled
        {
            get
            {
                if (Item != null && Parent != null && _index != null && _index.Count > 0 &&
                    _index[_index.Count - 1] != Parent.TreeViewContainerItems.Count - 1)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A container with a null child list is left as it is.
        /// </summary>
        void PropagateIsDisabled(IndexedAutomationEntryContainer container, bool isDisabled)
        {
            var items = container.ContainerItems;
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                item.IsDisabled = isDisabled;
            }
        }

        void PropagateFiducialOK(IndexedAutomationEntryContainer container, bool fiducialOK)
        {
            var items = container.ContainerItems;
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                item.FiducialOK = fiducialOK;
            }
        }

        /// <summary>
        /// GetAutomationStartIndex, GetAutomationEntries, FindSensorEntry and Action use Parent
        /// without a null check, so it must be set before those are called.
        /// </summary>
        public IndexedAutomationEntryContainer Parent { get; set; }
        public AutomationEntry Item { get; set; }

        public BaseXYVector AbsoluteStartPoint
        {
            get => _absoluteStartPoint;
            set
            {
                if (_absoluteStartPoint != value)
                {
                    _absoluteStartPoint = value;
                    OnPropertyChanged();
                }
            }
        }

        public BaseXYVector AbsoluteEndPoint
        {
            get => _absoluteEndPoint;
            set
            {
                if (_absoluteEndPoint != value)
                {
                    _absoluteEndPoint = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Constructor
        public IndexedAutomationEntry()
        {
        }

        /// <summary>
        /// The index is taken from the shared cursor at construction, so the order of construction
        /// defines the numbering.
        /// </summary>
        public IndexedAutomationEntry(int index, int level, AutomationEntry item)
        {
            this.Item = item;
            this.SequentialAdd(index, level);
        }
        #endregion

        #region Current
        /// <summary>
        /// After clearing, SetCurrent(0, 0) finds depth 0 equal to level 0 and appends, giving [0].
        /// </summary>
        public static void ClearCurrent()
        {
            _currentindex.Clear();
        }

        /// <summary>
        /// Copies the given list, so later changes by the caller do not move the cursor.
        /// </summary>
        public static void SetCurrent(List<int> index)
        {
            _currentindex = new List<int>(index);
        }

        /// <summary>
        /// When the cursor depth equals level, the cursor descends by appending. Otherwise deeper
        /// levels are trimmed and the element at level is overwritten. Example: [0,2,1] with (3, 1)
        /// trims to [0,2] and then gives [0,3]; [0,2] with (0, 2) gives [0,2,0]. A level greater
        /// than the depth makes the indexer throw.
        /// </summary>
        static void SetCurrent(int index, int level)
        {
            if (_currentindex.Count == level)
            {
                _currentindex.Add(index);
            }
            else
            {
                for (int i = (_currentindex.Count - 1); i > level; i--)
                {
                    int j = _currentindex.Count - 1;
                    _currentindex.RemoveAt(j);
                }
                _currentindex[level] = index;
            }
        }
        
        /// <summary>
        /// Returns a copy, so callers cannot change the shared cursor.
        /// </summary>
        public static List<int> GetCurrent()
        {
            return _currentindex.ToList();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepare may throw from the sensor check, and it returns false when a detect surface is
        /// required. In that case no refresh runs and no messages are set.
        /// </summary>
        public virtual void Refresh()
        {
            if (Item is AutomationEntry autoEntry)
            {
                Utils.ClearReportProgress();
                if (Prepare(true))
                {
                    autoEntry.SetRunAutomationMessage(string.Format("{0}, Refresh {1}", Index, autoEntry.ToString()));
                    autoEntry.Refresh(this);
                    autoEntry.SetRunAutomationMessage(string.Format("{0}, Performed refresh {1}", Index, autoEntry.ToString()));
                }
            }
        }

        public RunSettings GetActiveRunSettings()
        {
            return Item?.GetActiveRunSettings();
        }

        /// <summary>
        /// Fiducial-OK flags are cleared on all containers before the step and recomputed after it,
        /// so the tree colours show only this action's result. A combined-fiducials entry runs
        /// image processing on the parent container inside WrapAroundSpread and then closes the
        /// monitor and image windows. Any other entry runs its own Action.
        /// </summary>
        public virtual void Action()
        {
            if (Item is AutomationEntry autoEntry)
            {
                Utils.ClearReportProgress();
                if (Prepare(true))
                {
                    autoEntry.SetRunAutomationMessage(string.Format("{0}, Action '{1}'", Index, autoEntry.ToString()));
                    FindFiducialHelpers.ClearFiducialOKForAllContainers(Parent, null);
                    if (Item is ExecuteCombinedFiducialsEntry)
                    {
                        var tester = autoEntry.GetTester();
                        var runSettings = autoEntry.GetActiveRunSettings();
                        TesterServices.WrapAroundSpread(tester, runSettings, () =>
                        {
                            Parent.ExecuteImageProcessing(true, (Item as ExecuteCombinedFiducialsEntry).IncludeSubContainers, true, false);
                        });
                        runSettings.CleanupFiducialMonitorWindow();
                        runSettings.CleanupImageProcessWindow();
                    }
                    else
                    {
                        autoEntry.Action(this);
                    }
                    FindFiducialHelpers.UpdateFiducialOKForAllContainers(Parent);
                    autoEntry.SetRunAutomationMessage(string.Format("{0}, Performed action '{1}'", Index, autoEntry.ToString()));
                }
            }
        }

        /// <summary>
        /// Unlike Refresh and Action, this skips Prepare, so no sensor or detect-surface check
        /// happens before the move.
        /// </summary>
        public virtual void MoveTo()
        {
            if (Item is AutomationEntry autoEntry)
            {
                Utils.ClearReportProgress();
                autoEntry.MoveTo(this);
                autoEntry.SetRunAutomationMessage(string.Format("{0}, Performed move to '{1}'", Index, autoEntry.ToString()));
            }
        }

        /// <summary>
        /// Entries that ShouldExecute rejects are skipped silently. A combined-fiducials entry runs
        /// image processing on the parent and then the picture run before test. Other entries go
        /// through SafeExecute. Prepare is not called here.
        /// </summary>
        public virtual void Execute(bool useSafeZHeight = false)
        {
            if (!ShouldExecute())
            {
                return;
            }

            if (Item is ExecuteCombinedFiducialsEntry entry)
            {
                entry.SetRunAutomationMessage(Index + ", Execute combined image processing");
                Parent.ExecuteImageProcessing(useSafeZHeight, entry.IncludeSubContainers, false, true);
                Parent.ExecutePictureRunBeforeTest(useSafeZHeight);
                entry.SetRunAutomationMessage(Index + ", Performed execute combined image processing");
            }
            else if (Item is AutomationEntry autoEntry)
            {
                autoEntry.SetRunAutomationMessage(Index + ", Execute '" + autoEntry.ToString() + "'");
                autoEntry.SafeExecute(this, useSafeZHeight);
                autoEntry.SetRunAutomationMessage(Index + ", Performed execute '" + autoEntry.ToString() + "'");
            }
        }

        /// <summary>
        /// CheckSensor runs first with resolve on, so a mismatched sensor is switched by executing
        /// the matching SensorEntry. The result is false only when checkTouchdown is set and a
        /// detect-surface step is reported as required.
        /// </summary>
        public virtual bool Prepare(bool checkTouchdown)
        {
            CheckSensor();
            if (checkTouchdown && CheckDetectSurface())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a candidate entry without resolving, so a sensor mismatch throws
        /// RunAutomationException instead of switching sensors. The detect-surface check always
        /// runs here.
        /// </summary>
        public virtual bool PrepareAddorRefresh(AutomationEntry entry)
        {
            CheckSensor(entry, false);
            return !CheckDetectSurface();
        }

        /// <summary>
        /// Returns true, after showing a modal warning, when the helper reports that a
        /// detect-surface step is needed before this node.
        /// </summary>
        bool CheckDetectSurface()
        {
            if (DetectSurfaceHelpers.LocateDetectSurfaceBeforeIndexedEntry(this))
            {
                Utils.MessageBoxImpl.MessageBoxShow(ViewModelAutomationCommands.Instance.GetEditorWindow(),
                    Resources.Detect_surface_required, Resources.Detect_surface_warning, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The tester and run settings come from this node's Item, but the entry kind that is
        /// checked comes from entry. The check ends early unless the tester is at tool position,
        /// and it only applies to entries with a position or entries that set Z height. Serial
        /// number, force range and type are compared with the nearest SensorEntry, and any mismatch
        /// counts. With resolve set, that SensorEntry is executed with safe Z height. Otherwise a
        /// message listing each mismatch is stored in the run settings and thrown.
        /// </summary>
        void CheckSensor(AutomationEntry entry, bool resolve = true)
        {
            var tester = Item.GetTester() as ITester;
            var currentSensor = tester.CurrentlyActiveSensorAssembly;
            var runSettings = Item.GetActiveRunSettings();

            if (!tester.IsAtToolPosition)
            {
                return;
            }

            if (entry is IAutomationEntryWithPosition || entry is IAutomationEntryThatSetsZHeight)
            {
                if (currentSensor.IsValid())
                {
                    var serialNumber = currentSensor.GetSensorSerialNumber();
                    var forceRange = currentSensor.GetForceRange();
                    var type = currentSensor.GetSensorType();

                    SensorEntry sensorEntry = FindSensorEntry();
                    if (sensorEntry != null)
                    {
                        var serialNumberMismatch = sensorEntry.PreferredSensorSerialNumber != serialNumber;
                        var forceRangeMismatch = sensorEntry.ForceRange != forceRange;
                        var typeMismatch = sensorEntry.SensorType != type;

                        if (serialNumberMismatch || forceRangeMismatch || typeMismatch)
                        {
                            if (resolve)
                            {
                                sensorEntry.SafeExecute(this, true);
                            }
                            else
                            {
                                List<string> descList = new List<string>();
                                if (serialNumberMismatch)
                                {
                                    descList.Add($"Expected s/n = '{sensorEntry.PreferredSensorSerialNumber}'");
                                }

                                if (forceRangeMismatch)
                                {
                                    // Invariant culture keeps the decimal separator fixed; newtons
                                    // are shown with no decimals and kgf with two.
                                    descList.Add(string.Format(CultureInfo.InvariantCulture, "Expected force range = {0:F0} [N] (= {1:F2} [kgf])", sensorEntry.ForceRange, sensorEntry.ForceRange / SiUnitsBase.NewtonPerKilogramForce));
                                }

                                if (typeMismatch)
                                {
                                    descList.Add("Sensor is of a different type");
                                }

                                string message = $"The currently selected sensor (s/n '{serialNumber}') is not the sensor ({string.Join(". ", descList)}) required for this step. Just change to the sensor required and try again";
                                runSettings.RunAutomationMessage = message;
                                throw new RunAutomationException(message, AutomationApplicationErrors.NoValidSensor);
                            }
                        }
                    }
                }
            }
        }

        void CheckSensor()
        {
            CheckSensor(this.Item, true);
        }

        /// <summary>
        /// A node whose Item is a SensorEntry returns it directly. A nested node scans its parent's
        /// ContainerItems backward, starting one position earlier when its position is above 1, so
        /// position 3 scans 2,1,0 and position 1 scans 1,0. If nothing is found, the parent
        /// container repeats the search among its own predecessors, moving up the tree. A top-level
        /// node at position 0 gets null. The list positions are assumed to match the index
        /// elements.
        /// </summary>
        SensorEntry FindSensorEntry()
        {
            var currentIndex = GetIndex();
            var currentIndexEntry = currentIndex[currentIndex.Count - 1];
            SensorEntry sensorEntry = null;

            if (Item is SensorEntry)
            {
                sensorEntry = this.Item as SensorEntry;
                return sensorEntry;
            }

            if (currentIndex.Count > 1)
            {
                if (currentIndexEntry > 1)
                {
                    currentIndexEntry--;
                }
                for (int i = currentIndexEntry; i >= 0; i--)
                {
                    var item = this.Parent.ContainerItems[i];
                    // Exact type match here, whereas the top-level branch below uses "as", which
                    // also accepts subclasses of SensorEntry.
                    if (item.Item.GetType() == typeof(SensorEntry))
                    {
                        sensorEntry = item.Item as SensorEntry;
                        break;
                    }
                }
                if (sensorEntry == null)
                {
                    return this.Parent.FindSensorEntry();
                }
                return sensorEntry;
            }
            else if (currentIndexEntry > 0)
            {
                for (int i = currentIndexEntry; i >= 0; i--)
                {
                    var item = this.Parent.ContainerItems[i].Item as SensorEntry;
                    if (item != null)
                    {
                        sensorEntry = item;
                        break;
                    }
                }
            }

            return sensorEntry;
        }
        
        /// <summary>
        /// Bubbles the notification up the Parent chain; a node with no parent ends it.
        /// </summary>
        public virtual void OnVisualisationChanged()
        {
            Parent?.OnVisualisationChanged();
        }

        /// <summary>
        /// Renumbers only the last level, as when a node moves within its container. A node with no
        /// path is ignored.
        /// </summary>
        public void UpdateIndex(int newIndex)
        {
            if (_index == null || _index.Count == 0)
            {
                return;
            }
            _index[_index.Count - 1] = newIndex;
            OnPropertyChanged(nameof(Index));
        }

        /// <summary>
        /// Rewrites an outer level after an enclosing container moves. It needs at least two
        /// levels, and level must be below the path length.
        /// </summary>
        public void UpdateContainerIndex(int newIndex, int level)
        {
            if (_index == null || _index.Count < 2)
            {
                return;
            }
            _index[level] = newIndex;
            OnPropertyChanged(nameof(Index));
        }

        /// <summary>
        /// Moves the shared cursor and then copies it, so this node's path is fixed and later
        /// cursor moves do not affect it.
        /// </summary>
        public void SequentialAdd(int index, int level)
        {
            IndexedAutomationEntry.SetCurrent(index, level);
            _index = new List<int>(_currentindex);  // create a new list based on currentindex
            OnPropertyChanged(nameof(Index));
        }

        public List<int> GetIndex()
        {
            return _index?.ToList();
        }

        public virtual string GetAutomationStartIndex()
        {
            return Parent.GetAutomationStartIndex();
        }

        /// <summary>
        /// Entries outside the run range count as zero.
        /// </summary>
        public virtual int CountEntries()
        {
            if (!ShouldExecute())
            {
                return 0;
            }
            return Item.CountEntries();
        }

        public virtual List<IndexedAutomationEntry> GetAutomationEntries()
        {
            return Parent.GetAutomationEntries();
        }

        /// <summary>
        /// A single entry's only sub-entry is itself; containers can return more through override.
        /// </summary>
        public virtual List<IndexedAutomationEntry> GetSubEntries()
        {
            return new List<IndexedAutomationEntry> { this };  // for single entry, return self
        }

        /// <summary>
        /// Setup-type entries (offset, null, limits, camera, light, leadframe and the others
        /// listed) always run. Any other entry runs when its padded path sorts at or after the
        /// start. Example: start "1,2" and current "1,10" pad to "00000001,00000002" and
        /// "00000001,00000010", so the current one runs; compared unpadded, "1,10" would sort
        /// first. Earlier entries run only when a later step depends on them.
        /// </summary>
        public virtual bool ShouldExecute()
        {
            if (Item is OffsetEntry || Item is NullEntry || Item is AutoHookEntry || Item is LowerLimitEntry || Item is ClearLowerLimitEntry 
                || Item is ResetMethodEntry || Item is CameraSettingsEntry || Item is ControlLightSourcesEntry || Item is LeadframeSelectLeadframeType)
            {
                return true;
            }

            var current = PaddedIndex(this.Index);
            var start = PaddedIndex(GetAutomationStartIndex());

            if (string.Compare(current, start) >= 0)
            {
                return true;
            }

            if (Item is SetFiducialEntry)
            {
                // A fiducial defined before the start still runs if some UseFiducialEntry that
                // will run refers to it by name.
                return GetAutomationEntries().Any((e) => e.Item is UseFiducialEntry ufEntry && e.ShouldExecute() && ufEntry.GetParent().GetFiducial(ufEntry.Name) == this.Item);
            }

            if (Item is SensorEntry)
            {
                // An earlier sensor step runs only when no other sensor step between it and the
                // start comes after it, so only the last sensor choice before the start is
                // replayed.
                return GetAutomationEntries()
                    .Where(e => string.Compare(PaddedIndex(e.Index), start) <= 0)
                    .Where(e => e.Item is SensorEntry)
                    .All(e => string.Compare(PaddedIndex(e.Index), current) <= 0);
            }

            // Same rule for detect surface: only the last detect-surface step at or before the
            // start runs.
            if (Item is DetectSurfaceEntry)
            {
                return GetAutomationEntries()
                    .Where(e => string.Compare(PaddedIndex(e.Index), start) <= 0)
                    .Where(e => e.Item is DetectSurfaceEntry)
                    .All(e => string.Compare(PaddedIndex(e.Index), current) <= 0);
            }

            if (Item is ExecuteCombinedFiducialsEntry)
            {
                // Runs when some set-fiducial step that will run is marked ExecuteAtStart.
                return GetAutomationEntries().Any((e) => e.Item is SetFiducialEntry sfEntry && e.ShouldExecute() && sfEntry.ExecuteAtStart);
            }

            return false;
        }

        /// <summary>
        /// Pads each level to eight digits so that string order matches numeric order level by
        /// level. A null or unparsable path becomes an empty string, which sorts before any padded
        /// path; an unparsable start therefore lets every entry run.
        /// </summary>
        private string PaddedIndex(string index)
        {
            try
            {
                return string.Join(",", index.Split(',').Select(int.Parse).Select(v => v.ToString("D8")).ToList());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public void PauseIfRequested()
        {
            Item?.PauseIfRequested();
        }

        /// <summary>
        /// Equality uses only the path string, so two nodes at the same position are equal whatever
        /// their Items.
        /// </summary>
        public bool Equals(IndexedAutomationEntry other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.Index != other.Index)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Overrides
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Override
        /// <summary>
        /// Shows the path, or null when there is none.
        /// </summary>
        public override string ToString()
        {
            return Index;
        }

        #endregion

        #region Dispose

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the Parent and Item references; neither is disposed. Afterward Item-based
        /// members see null, and repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Dispose of managed resources
                this.Parent = null;
                this.Item = null;
            }

            // Indicate that the instance has been disposed.
            _disposed = true;
        }
        #endregion
    }
}
