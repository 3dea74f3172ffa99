using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using AutomationModel.Services;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// An automation tweezer opening entry
    /// </summary>
    [Serializable]
    public class OpenTweezerEntry : AutomationEntry
    {         
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Open_tweezer; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be edited
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the OpenTweezerEntry class
        /// </summary>
        public OpenTweezerEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.OpenTweezer;
        }

        /// <summary>
        /// Execute entry, Do open tweezer
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            var activeRunSettings = GetActiveRunSettings();

            // The sensor is unspread and the stage moved to tool position before the tweezer
            // opens.
            TesterServices.UnSpread(tester, activeRunSettings);

            Parent.ToolPosition(false);

            activeRunSettings.LogAutomationMessage = "Open tweezer.";

            tester.OpenTweezer();
        }

        public override string ToString()
        {
            return "Open tweezer entry";
        }
    }
}
