/*
 * Runs an editable automation step that sets one digital output, chosen by provider name and
 * index, to Value. Description, DescriptionOfAssociatedFunction, OutputSelectionHelpers and
 * DigitalIOProviders are stored with change notification. Execute reads only ProviderName, Index
 * and Value. The helper list is serialized with the entry, while DigitalIOProviders is left out of
 * XML. OutputSelectionHelper pairs an output index with its two descriptions.
 */
using System;
using System.Collections.Generic;

namespace AutomationModel.Entries
{
    [Serializable]
    public class SetDigitalIOEntry : AutomationEntry
    {
        private string _providerName;
        private int _index;
        private string _description;
        private string _descriptionOfAssociatedFunction;
        private bool _value;
        /// <summary>
        /// Null until assigned, because the constructor creates neither list.
        /// </summary>
        private List<OutputSelectionHelper> _outputSelectionHelpers;
        private List<string> _digitalIOProviders;



        [System.Xml.Serialization.XmlIgnoreAttribute]
        public override string TypeName
        {
            get { return "Set digital IO"; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public string ProviderName
        {
            get { return _providerName; }
            set
            {
                // Each setter raises PropertyChanged only on a real change. For strings this
                // compares by value, so assigning an equal string is silent.
                if (_providerName != value)
                {
                    _providerName = value;
                    OnPropertyChanged("ProviderName");
                }
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public string DescriptionOfAssociatedFunction
        {
            get { return _descriptionOfAssociatedFunction; }
            set
            {
                if (_descriptionOfAssociatedFunction != value)
                {
                    _descriptionOfAssociatedFunction = value;
                    OnPropertyChanged("DescriptionOfAssociatedFunction");
                }
            }
        }

        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public List<OutputSelectionHelper> OutputSelectionHelpers
        {
            get { return _outputSelectionHelpers; }
            set
            {
                // Compares list references, so editing items inside the same list raises no
                // notification; only assigning a different list does.
                if (_outputSelectionHelpers !=  value)
                {
                    _outputSelectionHelpers = value;
                    OnPropertyChanged("OutputSelectionHelpers");
                }
            }

        }

        /// <summary>
        /// Excluded from XML, so an entry read back from XML has this list null until it is set
        /// again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<string> DigitalIOProviders
        {
            get { return _digitalIOProviders; }
            set
            {
                if (_digitalIOProviders != value)
                {
                    _digitalIOProviders = value;
                    OnPropertyChanged("DigitalIOProviders");
                }
            }

        }


        public SetDigitalIOEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.SetDigitalOutput;
        }

        /// <summary>
        /// Serializable record of one output's index and descriptions. The public parameterless
        /// constructor lets XmlSerializer build items when the list is read back.
        /// </summary>
        [Serializable]
        public class OutputSelectionHelper
        {
            public int Index { get; set; }
            public string Description { get; set; }
            public string DescriptionOfAssociatedFunction { get; set; }

            public OutputSelectionHelper()
            {

            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var t = GetTester();
            // Provider name and index are passed to the tester unchecked, so a null name or
            // out-of-range index reaches SetOutput as is.
            t.SetOutput(ProviderName, Index, Value);
        }

        public override string ToString()
        {
            // For example: "SetDigitalIOEntry SetOutput: ProviderName: 'IO1' Index: 3, Value:
            // True".
            return string.Format("SetDigitalIOEntry SetOutput: {0}: '{1}' {2}: {3}, {4}: {5}", nameof(ProviderName), ProviderName, nameof(Index), Index, nameof(Value), Value);
        }
    }
}
