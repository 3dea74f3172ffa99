using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    /// <summary>
    /// A place in the automation where a pattern, defined once in an enclosing container, is run.
    /// Its children are the pattern's entries; fiducials and image detection results found while
    /// it runs are kept per reference.
    /// </summary>
    [Serializable]
    public class PatternReference : AutomationEntry, IAmContainerReference, IAmContainer
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// The referred pattern, looked up by name from the enclosing containers; null when there
        /// is none.
        /// </summary>
        [XmlIgnore]
        public PatternEntry Pattern => GetPattern(Name) as PatternEntry;

        [XmlIgnore]
        public Dictionary<string, FiducialPosition> FiducialPositions { get; set; } = new Dictionary<string, FiducialPosition>();

        [XmlIgnore]
        public Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions { get; set; } = new Dictionary<string, TestImageProcessingPosition>();

        [XmlIgnore]
        public override string TypeName => Pattern?.TypeName ?? Resources.Pattern;

        [XmlIgnore]
        public List<AutomationEntry> AutomationEntries => Pattern?.AutomationEntries;

        /// <summary>
        /// Subscribes to the pattern's list; nothing happens when the pattern is not found.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                var pattern = Pattern;
                if (pattern != null)
                {
                    pattern.CollectionChanged += value;
                }
            }
            remove
            {
                var pattern = Pattern;
                if (pattern != null)
                {
                    pattern.CollectionChanged -= value;
                }
            }
        }

        /// <summary>
        /// Points the pattern at this reference, then lets it record its start position.
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var pattern = Pattern;
            if (pattern == null)
            {
                SetLogAutomationMessage("Pattern '" + Name + "' not found");
                return;
            }
            pattern.PreparePatternEntry(pattern.GetStartPosition(), this);
            pattern.Execute(indexedentry, useSafeZHeight, error);
        }

        public void PrepareContainer(Position pos) => Pattern?.PreparePatternEntry(pos, this);

        public Position GetStartPosition() => Pattern?.GetStartPosition();

        public bool SupportsAdd() => true;

        public AutomationEntryContainer GetContainer() => Pattern;

        public int GetNrOfRepeats() => Pattern?.GetNrOfRepeats() ?? 0;

        public void ResetRepeatNr()
        {
        }

        public bool EndRepeatingExecution() => false;

        public string SetCurrentRepeatNr(int repeatNr) => null;

        public int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false)
            => Pattern?.AddAutomationEntry(entry, nextTo, after) ?? -1;

        /// <summary>
        /// Makes this reference the pattern's current one and loads its detection results.
        /// </summary>
        public void PrepareImageProcessing()
        {
            var pattern = Pattern;
            if (pattern != null)
            {
                pattern.PreparePatternEntry(pattern.GetStartPosition(), this);
                pattern.PrepareImageProcessing();
            }
        }

        public bool IsFiducial() => false;

        public void LoadContainerLists() => Pattern?.LoadContainerLists();

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex) => false;

        public override int CountEntries() => 1 + (Pattern?.CountEntries() ?? 0);

        public override int GetNrOfExecutions() => 1 + GetNrOfRepeats() * (Pattern?.GetNrOfExecutions() ?? 0);

        public override string ToString() => "Pattern reference, Name: " + Name;
    }
}
