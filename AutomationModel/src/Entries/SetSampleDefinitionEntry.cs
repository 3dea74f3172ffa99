/*
 * Holds the settings a "set sample definition" automation step applies to its sample definition
 * before starting a new sample. These are a grading-run settings object, a picture-run settings
 * object, three close-time flags and an offline flag. The scalar properties raise a change
 * notification only when their value changes. Execute does nothing when the parent is a
 * MatrixEntry. Otherwise it calls SetSampleDefinition with no location, which looks up the
 * definition, copies the entry's settings onto it and calls AutomationServices.NewSample inside
 * the automation's operator-confirmation wrapper. ToString resolves the definition's display name
 * through GetChoices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    [Serializable]
    public class SetSampleDefinitionEntry : AutomationEntryWithSampleDefinition
    {
        /// <summary>
        /// Starts as a GradingRunSettings built with true; the GradingRunForAutomation setter
        /// replaces this instance.
        /// </summary>
        GradingRunSettings _GradingRunForAutomation = new GradingRunSettings(true);
        [XmlIgnore]
        public override string TypeName { get { return Resources.Set_sample_definition; } }

        private bool _performAutoGradingWhenClosed;
        /// <summary>
        /// Each bool setter assigns and notifies only when the value differs, so setting the same
        /// value again raises no PropertyChanged.
        /// </summary>
        public bool PerformAutoGradingWhenClosed
        {
            get { return _performAutoGradingWhenClosed; }
            set { if (_performAutoGradingWhenClosed != value) { _performAutoGradingWhenClosed = value; OnPropertyChanged("PerformAutoGradingWhenClosed"); } }
        }

        private bool _performPictureRunWhenClosed;
        public bool PerformPictureRunWhenClosed
        {
            get { return _performPictureRunWhenClosed; }
            set { if (_performPictureRunWhenClosed != value) { _performPictureRunWhenClosed = value; OnPropertyChanged("PerformPictureRunWhenClosed"); } }
        }

        private bool _showGradingOverViewWhenClosed;
        public bool ShowGradingOverViewWhenClosed
        {
            get { return _showGradingOverViewWhenClosed; }
            set { if (_showGradingOverViewWhenClosed != value) { _showGradingOverViewWhenClosed = value; OnPropertyChanged("ShowGradingOverViewWhenClosed"); } }
        }

        private bool _offline;
        public bool Offline
        {
            get { return _offline; }
            set { if (_offline != value) { _offline = value; OnPropertyChanged(nameof(Offline)); } }
        }

        /// <summary>
        /// Unlike the bool properties, this setter always assigns and notifies, even for the same
        /// instance; any exception is passed to Utils.HandleException and not rethrown.
        /// </summary>
        public GradingRunSettings GradingRunForAutomation
        {
            get { return _GradingRunForAutomation; }
            set {
                try
                {
                    _GradingRunForAutomation = value;
                    OnPropertyChanged("GradingRunForAutomation");
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        PictureRunSettings _pictureRunSettings = new PictureRunSettings();
        /// <summary>
        /// Assigns and notifies without an equality check or exception handling, so exceptions from
        /// change handlers reach the caller.
        /// </summary>
        public PictureRunSettings PictureRunSettings
        {
            get
            {
                return _pictureRunSettings;
            }
            set
            {
                _pictureRunSettings = value;
                OnPropertyChanged("PictureRunSettings");
            }
        }

        public SetSampleDefinitionEntry()
        {
            // Tags the entry with its command type so it can be told apart from other automation
            // entries.
            CommandType = (int)ENAutomationCommandTypes.SetSampleDefinition;
        }

        /// <summary>
        /// Acts only when the parent is not a MatrixEntry and then starts the sample with no
        /// location (null, null); the indexed entry, useSafeZHeight and error arguments are not
        /// used.
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            //If loop is in parent
            MatrixEntry matrixEntry = this.Parent as MatrixEntry;
            if (matrixEntry == null)
            {
                SetSampleDefinition(null, null);
            }
        }

        /// <summary>
        /// Turns a missing sample definition into a RunAutomationException with
        /// SampleDefinitionPossiblyHasNoMethod, so it never returns null.
        /// </summary>
        internal SampleDefinition GetSampleDefinitionForSampleDefinitionEntry()
        {
            SampleDefinition currentSampleDefinition = GetSampleDefinition();
            if(currentSampleDefinition == null)
            {
                string message = "The sample definition is not good. Did you select a method?";
                throw new RunAutomationException(message, AutomationApplicationErrors.SampleDefinitionPossiblyHasNoMethod);
            }
            return currentSampleDefinition;
        }

        /// <summary>
        /// The definition lookup throws before anything is copied, so a missing definition leaves
        /// no partial changes. Every setting is assigned onto the definition before NewSample runs,
        /// so the new sample sees them.
        /// </summary>
        internal void SetSampleDefinition(int? locationX, int? locationY)
        {
            RunSettings runSettings = GetActiveRunSettings();
            SampleDefinition currentSampleDefinition = GetSampleDefinitionForSampleDefinitionEntry();
            currentSampleDefinition.GradingRunForAutomation = this.GradingRunForAutomation;
            currentSampleDefinition.PerformAutoGradingWhenClosed = this.PerformAutoGradingWhenClosed;
            currentSampleDefinition.PerformPictureRunWhenClosed = this.PerformPictureRunWhenClosed;
            currentSampleDefinition.PictureRunSettings = this.PictureRunSettings;
            currentSampleDefinition.ShowGradingOverViewWhenClosed = this.ShowGradingOverViewWhenClosed;
            currentSampleDefinition.Offline = this.Offline;

            //Set sample definition
            var automation = GetAutomation();
            // With no automation, the settings are still written onto the definition, but no
            // sample is started.
            if (automation != null)
                automation.WrapAroundWaitingOnOperatorConfirmation(() => AutomationServices.NewSample(currentSampleDefinition, runSettings, locationX, locationY));
        }

        public override string ToString()
        {
            string definitionName = string.Empty;
            //Resolve definition names
            Dictionary<int, string> choices = GetChoices();

            // With no DefinitionNr, no choices, or a number missing from the dictionary, the name
            // concatenates as empty. A failed TryGetValue sets the name to null, and "+" treats
            // null as "".
            if (this.DefinitionNr.HasValue && choices != null)
            {
                choices.TryGetValue(this.DefinitionNr.Value, out definitionName);
            }

            return "Set sample definition entry, " + "Definition name: " + definitionName;
        }
    }
}
