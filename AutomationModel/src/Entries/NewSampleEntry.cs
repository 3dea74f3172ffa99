using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using AutomationModel.Services;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// An automation new sample entry
    /// </summary>
    [Serializable]
    public class NewSampleEntry : AutomationEntryWithSampleDefinition
    {        
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.New_sample; }
        }

        /// <summary>
        /// Initializes a new instance of the NewSampleEntry class
        /// </summary>
        public NewSampleEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.NewSample;
        }

        /// <summary>
        /// Execute entry, show new sample dialog
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var activeRunSettings = GetActiveRunSettings();
            var sampleDefinition = GetSampleDefinition();

            // The sample dialog runs inside the automation's wait on operator confirmation; if
            // there is no automation, nothing runs and no sample is created.
            GetAutomation()?.WrapAroundWaitingOnOperatorConfirmation(() =>
            {
                var location = sampleDefinition.GetLocation();
                // A missing location passes null for both location parts.
                AutomationServices.NewSample(sampleDefinition, activeRunSettings, location?.Item1, location?.Item2);
            });
        }

        public override string ToString()
        {
            // When no definition is chosen, the name is shown empty; otherwise DefinitionNr
            // indexes into GetChoices().
            return $"{"New sample entry"}, {"Definition name"}: {(DefinitionNr == null ? null : GetChoices()[DefinitionNr.Value])}";
        }
    }
}
