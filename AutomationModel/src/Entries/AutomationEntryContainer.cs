using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    /// <summary>
    /// An entry that holds child entries, and the patterns they refer to. Lookups that the
    /// children make (fiducials, matrices, patterns, sample definitions, run settings) go to the
    /// nearest container that knows the answer and from there up to the root Automation.
    /// </summary>
    [Serializable]
    public class AutomationEntryContainer : AutomationEntry, IShouldPrepareLocations
    {
        private List<AutomationEntry> _automationEntries = new List<AutomationEntry>();
        private List<PatternEntry> _patternEntries = new List<PatternEntry>();
        private EasyAutomation _easyAutomation = new EasyAutomation();
        private Position _startPosition;
        private bool _disposed;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The child entries in execution order.
        /// </summary>
        public List<AutomationEntry> AutomationEntries
        {
            get { return _automationEntries; }
            set { _automationEntries = value ?? new List<AutomationEntry>(); }
        }

        /// <summary>
        /// Pattern definitions kept in this container; PatternReference entries below it refer to
        /// them by name.
        /// </summary>
        public List<PatternEntry> PatternEntries
        {
            get { return _patternEntries; }
            set { _patternEntries = value ?? new List<PatternEntry>(); }
        }

        /// <summary>
        /// One set of easy-automation heights per automation: nested containers use the root's.
        /// </summary>
        public EasyAutomation EasyAutomation
        {
            get { return Parent != null ? Parent.EasyAutomation : _easyAutomation; }
            set
            {
                if (value != null)
                {
                    _easyAutomation = value;
                }
            }
        }

        /// <summary>
        /// The fiducial entries directly in this container, filled by LoadContainerLists.
        /// </summary>
        [XmlIgnore]
        public List<SetFiducialEntry> FiducialEntries { get; } = new List<SetFiducialEntry>();

        /// <summary>
        /// The matrix entries directly in this container, filled by LoadContainerLists.
        /// </summary>
        [XmlIgnore]
        public List<MatrixEntry> MatrixEntries { get; } = new List<MatrixEntry>();

        /// <summary>
        /// Fiducials found during the run, keyed by fiducial name plus cell postfix.
        /// </summary>
        [XmlIgnore]
        public virtual Dictionary<string, FiducialPosition> FiducialPositions { get; set; } = new Dictionary<string, FiducialPosition>();

        /// <summary>
        /// Image detection results, keyed by the child's index plus cell postfix.
        /// </summary>
        [XmlIgnore]
        public virtual Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; } = new Dictionary<string, TestImageProcessingPosition>();

        #region Children

        /// <summary>
        /// Appends the entry when no neighbour is given or the neighbour is not a child here,
        /// otherwise inserts it before or after the neighbour. Returns the index it got.
        /// </summary>
        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
        {
            int index = nextTo == null ? -1 : AutomationEntries.IndexOf(nextTo);
            index = index < 0 ? AutomationEntries.Count : (after ? index + 1 : index);
            if (entry.GetParent() != this)
            {
                entry.SetParent(this);
            }
            AutomationEntries.Insert(index, entry);
            LoadContainerLists();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry, index));
            ChildHasChanged();
            return index;
        }

        /// <summary>
        /// Removes the child at the index; an index outside the list is ignored.
        /// </summary>
        public void RemoveAutomationEntry(int index)
        {
            if (index < 0 || index >= AutomationEntries.Count)
            {
                return;
            }
            var entry = AutomationEntries[index];
            AutomationEntries.RemoveAt(index);
            LoadContainerLists();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, entry, index));
            ChildHasChanged();
        }

        /// <summary>
        /// Rebuilds the fiducial and matrix lists of this container and of every container below.
        /// The list instances stay the same.
        /// </summary>
        public void LoadContainerLists()
        {
            FiducialEntries.Clear();
            FiducialEntries.AddRange(AutomationEntries.OfType<SetFiducialEntry>());
            MatrixEntries.Clear();
            MatrixEntries.AddRange(AutomationEntries.OfType<MatrixEntry>());
            foreach (var container in SubContainers())
            {
                container.LoadContainerLists();
            }
        }

        /// <summary>
        /// Links every child and pattern, at any depth, to its container.
        /// </summary>
        public void UpdateParents()
        {
            foreach (var entry in AutomationEntries.Concat(PatternEntries))
            {
                entry.SetParent(this);
                (entry as AutomationEntryContainer)?.UpdateParents();
            }
        }

        /// <summary>
        /// Replaces every obsolete entry, at any depth, by the entry it converts to.
        /// </summary>
        public void ConvertLegacyEntries()
        {
            for (int i = 0; i < AutomationEntries.Count; i++)
            {
                if (AutomationEntries[i] is IObsoletedAutomationEntry obsolete)
                {
                    AutomationEntries[i] = obsolete.Convert();
                }
            }
            foreach (var container in SubContainers())
            {
                container.ConvertLegacyEntries();
            }
        }

        public override List<T> GetEntriesOfType<T>()
        {
            var entries = base.GetEntriesOfType<T>();
            foreach (var entry in AutomationEntries.Concat(PatternEntries))
            {
                entries.AddRange(entry.GetEntriesOfType<T>());
            }
            return entries;
        }

        /// <summary>
        /// The sum over the children; the container itself is not counted.
        /// </summary>
        public override int CountEntries() => AutomationEntries.Sum(e => e.CountEntries());

        /// <summary>
        /// The sum over the children for one pass; containers that repeat multiply it.
        /// </summary>
        public override int GetNrOfExecutions() => AutomationEntries.Sum(e => e.GetNrOfExecutions());

        /// <summary>
        /// How many container levels there are, this one included.
        /// </summary>
        public int GetDepth() => 1 + SubContainers().Select(c => c.GetDepth()).DefaultIfEmpty(0).Max();

        protected virtual int GetAutomationDepth() => GetDepth();

        /// <summary>
        /// The matrices directly in this container.
        /// </summary>
        public List<MatrixEntry> GetDirectSubmatrices() => AutomationEntries.OfType<MatrixEntry>().ToList();

        /// <summary>
        /// Every matrix element at any depth below this container.
        /// </summary>
        public List<MatrixElementEntry> GetSubmatrixElements() => GetEntriesOfType<MatrixElementEntry>();

        private IEnumerable<AutomationEntryContainer> SubContainers() => AutomationEntries.Concat(PatternEntries).OfType<AutomationEntryContainer>();

        #endregion

        #region Repeats and execution

        /// <summary>
        /// A plain container runs its children once.
        /// </summary>
        public virtual int GetNrOfRepeats() => 1;

        public virtual bool EndRepeatingExecution() => false;

        /// <summary>
        /// Whether the children run after the container entry itself was executed.
        /// </summary>
        public virtual bool ProcessContainer() => true;

        public virtual Position GetStartPosition() => _startPosition;

        public virtual void SetStartPosition(Position position)
        {
            _startPosition = position;
        }

        /// <summary>
        /// Prepares the matrix locations of every entry below that has them, in tree order, and
        /// returns them all.
        /// </summary>
        public virtual List<MatrixLocation> PrepareLocations(bool onlyMatrices = false)
        {
            var locations = new List<MatrixLocation>();
            foreach (var entry in AutomationEntries.OfType<IShouldPrepareLocations>())
            {
                locations.AddRange(entry.PrepareLocations(onlyMatrices) ?? new List<MatrixLocation>());
            }
            return locations;
        }

        public void ResetMatrixLocations()
        {
            foreach (var element in GetSubmatrixElements())
            {
                element.ResetLocations();
            }
        }

        /// <summary>
        /// Creates fresh image detection results for the current cell of every enabled test image
        /// processing child.
        /// </summary>
        public void LoadTestImageProcessing()
        {
            var positions = TestImageProcessingPositions;
            if (positions == null)
            {
                return;
            }
            string postfix = GetCurrentCellPostfix();
            for (int i = 0; i < AutomationEntries.Count; i++)
            {
                if (AutomationEntries[i] is TestImageProcessingEntry entry && !entry.IsDisabled)
                {
                    positions[i + postfix] = new TestImageProcessingPosition { TestWithImageProcessing = entry };
                }
            }
        }

        public void PrepareImageProcessing() => LoadTestImageProcessing();

        /// <summary>
        /// The root closes the fiducial monitor.
        /// </summary>
        public override void ExecuteFiducialsAndCloseMonitorWindow()
        {
            if (Parent != null)
            {
                Parent.ExecuteFiducialsAndCloseMonitorWindow();
                return;
            }
            GetActiveRunSettings()?.CleanupFiducialMonitorWindow();
        }

        #endregion

        #region Cells

        /// <summary>
        /// The path of the current cells of all enclosing matrices; empty outside any matrix.
        /// </summary>
        public virtual string GetCurrentCellPostfix() => Parent?.GetCurrentCellPostfix() ?? string.Empty;

        public virtual string GetCurrentCellAndMatrixPostfix() => Parent?.GetCurrentCellAndMatrixPostfix() ?? string.Empty;

        public virtual IList<System.Drawing.Point> GetCurrentMatrixElementNested() => Parent?.GetCurrentMatrixElementNested() ?? new List<System.Drawing.Point>();

        #endregion

        #region Lookups

        public override FiducialPosition GetFiducialPosition(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (FiducialPositions != null && FiducialPositions.TryGetValue(name + GetCurrentCellPostfix(), out var position))
            {
                return position;
            }
            return Parent?.GetFiducialPosition(name);
        }

        public override void AddFiducialPosition(string fiducialName, FiducialPosition fidpos)
        {
            if (FiducialPositions == null)
            {
                Parent?.AddFiducialPosition(fiducialName, fidpos);
                return;
            }
            FiducialPositions[fiducialName + GetCurrentCellPostfix()] = fidpos;
        }

        /// <summary>
        /// The index is that of a child of this container, so the lookup does not go up.
        /// </summary>
        public override TestImageProcessingPosition GetTestImageProcessingPosition(string index)
        {
            TestImageProcessingPosition position = null;
            TestImageProcessingPositions?.TryGetValue(index + GetCurrentCellPostfix(), out position);
            return position;
        }

        public override void AddTestImageProcessingPosition(string index, TestImageProcessingPosition tip)
        {
            if (TestImageProcessingPositions != null)
            {
                TestImageProcessingPositions[index + GetCurrentCellPostfix()] = tip;
            }
        }

        public override SetFiducialEntry GetFiducial(string name)
            => AutomationEntries.OfType<SetFiducialEntry>().FirstOrDefault(f => f.Name == name) ?? Parent?.GetFiducial(name);

        public override MatrixEntry GetMatrix(string name)
            => AutomationEntries.OfType<MatrixEntry>().FirstOrDefault(m => m.Name == name) ?? Parent?.GetMatrix(name);

        public override AutomationEntryContainer GetPattern(string name)
            => PatternEntries.FirstOrDefault(p => p.Name == name) ?? Parent?.GetPattern(name);

        public virtual Dictionary<int, string> GetChoices() => Parent?.GetChoices();

        internal virtual SampleDefinition GetSampleDefinition(int? definitionNr) => Parent?.GetSampleDefinition(definitionNr);

        internal virtual void ToolPosition(bool enforce = false) => Parent?.ToolPosition(enforce);

        public virtual void ChildHasChanged() => Parent?.ChildHasChanged();

        #endregion

        /// <summary>
        /// Disposes the children and patterns as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                foreach (var entry in AutomationEntries.Concat(PatternEntries))
                {
                    entry.Dispose();
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
