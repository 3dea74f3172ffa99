using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// An automation null entry
    /// </summary>
    [Serializable]
    public class NullEntry : AutomationEntry
    {
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Null; }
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
        /// Initializes a new instance of the NullEntry class
        /// </summary>
        public NullEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Null;
        }

        /// <summary>
        /// Execute entry, Do null the sensor
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Not used</param>
        /// <param name="error">Not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Nulls the force sensor on the tester, with no stage move and no check of which
            // sensor is active.
            GetTester().NullSensor();
        }        

        public override string ToString()
        {
            return "Null sensor entry";
        }
    }
}
