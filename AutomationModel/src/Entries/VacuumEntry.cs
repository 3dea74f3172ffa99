using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using AutomationModel.Entries;
using AutomationModel.Services;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
    /// <summary>
    /// Vacuum entry to set enable vacuum on or off
    /// </summary>
    [Serializable]
    public class VacuumEntry : AutomationEntry
    {
        bool _EnableVacuum1;
        bool _EnableVacuum2;
        /// <summary>
        /// The constructor for the VacuumEntry class
        /// </summary>
        public VacuumEntry()
            : base()
        {
            CommandType = (byte)ENAutomationCommandTypes.Vacuum;
        }
        /// <summary>
        /// Specific type name for entry type, is shown in editor [Parent.Type] element for each entry and is used for specific item editors. This is initialized with the entrytype name of VacuumEntry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Vacuum; }
        }
        /// <summary>
        /// Flag indicating if this settable item supports replacing the value to a user specified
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
        /// Gets / Sets if vacuum 1 should be enabled
        /// </summary>
        public bool EnableVacuum1
        {
            get
            {
                return this._EnableVacuum1;
            }
            set
            {
                if (value != this._EnableVacuum1)
                {
                    this._EnableVacuum1 = value;
                    OnPropertyChanged("EnableVacuum1");
                }
            }
        }
        /// <summary>
        /// Gets / Sets if vacuum 2 should be enabled
        /// </summary>
        public bool EnableVacuum2
        {
            get
            {
                return this._EnableVacuum2;
            }
            set
            {
                if (value != this._EnableVacuum2)
                {
                    this._EnableVacuum2 = value;
                    OnPropertyChanged("EnableVacuum2");
                }
            }
        }
        /// <summary>
        ///Applies or removes vacuum1 and vacuum 2
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be executed now</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            // Valve 0 follows EnableVacuum1 and valve 1 follows EnableVacuum2; both are always
            // set, including when turning off.
            tester.ApplyAirvalve(0,EnableVacuum1);
            tester.ApplyAirvalve(1, EnableVacuum2);
        }
        /// <summary>
        /// The ToString method
        /// </summary>
        /// <returns>The entry as a string</returns>
        public override string ToString()
        {
            return string.Format("Vacuum entry, vacuum 1: {0}, vacuum 2: {1}", this.EnableVacuum1, this.EnableVacuum2);
        }
    }
}
