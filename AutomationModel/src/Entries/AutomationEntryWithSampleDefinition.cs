/*
 * Automation entry tied to a sample definition chosen by number. The choice list and the
 * definition are fetched from Parent on each call, giving null when there is no parent.
 * DefinitionChoices exposes those choices for binding but is not written to XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
    public class AutomationEntryWithSampleDefinition : AutomationEntry
    {
        private int? _definitionNr;
        private bool _showDesignation;
        internal Dictionary<int, string> GetChoices()
        {
            return Parent?.GetChoices();
        }

        internal SampleDefinition GetSampleDefinition()
        {
            return Parent?.GetSampleDefinition(DefinitionNr);
        }

        public int? DefinitionNr
        {
            get => _definitionNr;
            set
            {
                // Notifies only on a real change, whereas ShowDesignation below notifies on every
                // set, even with the same value.
                if (_definitionNr != value)
                {
                    _definitionNr = value;
                    OnPropertyChanged(nameof(DefinitionNr));
                }
            }
        }

        public bool ShowDesignation
        {
            get => _showDesignation;
            set
            {
                _showDesignation = value;
                OnPropertyChanged(nameof(ShowDesignation));
            }
        }

        [XmlIgnore]
        public Dictionary<int, string> DefinitionChoices => GetChoices();
    }
}
