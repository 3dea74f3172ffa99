using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// An automation reset method entry
    /// </summary>
    [Serializable]
    public class ResetMethodEntry : AutomationEntryWithSampleDefinition
    {
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Reset_method; }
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
        /// Initializes a new instance of the ResetMethodEntry class
        /// </summary>
        public ResetMethodEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.ResetMethod;
        }

        /// <summary>
        /// Execute entry, Reset all measurement parameters
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Does nothing when there is no sample definition or it has no method.
            GetSampleDefinition()?.Method?.ResetParameters();
        }
        
        public override string ToString()
        {
            return "Reset method entry";
        }
    }

}
