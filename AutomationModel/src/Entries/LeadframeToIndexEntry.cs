/*
 * Moves the mask over one leadframe element chosen by an index counted from one. When Align is
 * set, it first detects the right edge of the leadframe. The editor's list of choices is rebuilt
 * on each read, with keys 1 to 25 and display text from MatrixElementNrToString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeToIndexEntry : AutomationEntry
    {
        /// <summary>
        /// Counted from one; Execute subtracts one, so index 1 targets element 0.
        /// </summary>
        private int _index = 1;
        private bool _align;

        public LeadframeToIndexEntry()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => "Goto leadframe index";

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemsSource => GetColumnItemSourceSelector();

        public int Index 
        { 
            get => _index;
            set
            {
                if (_index == value)
                { 
                    return; 
                }
                _index = value;
                OnPropertyChanged("Index");
            }
        }

        public bool Align
        {
            get => _align;
            set
            {
                if (_align == value)
                {
                    return;
                }
                _align = value;
                OnPropertyChanged("Align");
            }
        }

        public override string ToString()
        {
            return string.Format("Leadframe goto index entry, index: {0}, align {1}", Index, Align);
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings automationSettings = GetActiveRunSettings();

            ITester tester = GetTester();
            // Edge detection, when requested, runs before the mask move, and both calls receive
            // the run's cancellation token.
            if (Align)
            {
                tester.DetectPositionOfRightEdgeOfLeadframe(automationSettings.CancellationToken);
            }

            tester.MoveMaskOverElementWithIndex(Index - 1, automationSettings.CancellationToken);
        }

        private Dictionary<int, string> GetColumnItemSourceSelector()
        {
            Dictionary<int, string> columnItemSourceSelector = new Dictionary<int, string>();
            MatrixElementNrToString converter = new MatrixElementNrToString();
            // Always 25 entries, whatever the leadframe's actual element count; each key maps to
            // the converter's text for that number.
            for (int i = 1; i <= 25; i++)
            {
                columnItemSourceSelector.Add(i,
                    converter.Convert(i, typeof(string), null, CultureInfo.InvariantCulture).ToString());
            }

            return columnItemSourceSelector;
        }
    }
}
