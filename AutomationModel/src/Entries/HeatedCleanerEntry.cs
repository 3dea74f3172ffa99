/*
 * Runs an automation step that switches the tester's heated cleaner heater and air to match
 * ApplyHeat and Blow. If the tester has no heated cleaner, Execute writes a trace line and returns
 * without throwing, so the automation run is not stopped.
 */
using System;
using System.Diagnostics;
using System.Windows.Automation;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class HeatedCleanerEntry : AutomationEntry
    {
        /// <summary>
        /// Both flags default to false, so a new entry turns heater and air off when executed.
        /// </summary>
        bool _applyHeat;
        bool _blow;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override string TypeName
        {
            get { return Resources.HeatedCleaner; }
        }

        public bool ApplyHeat
        {
            get { return _applyHeat; }
            set
            {
                if (_applyHeat != value)
                {
                    _applyHeat = value;
                    OnPropertyChanged("ApplyHeat");
                }
            }
        }

        public bool Blow
        {
            get { return _blow; }
            set
            {
                if (_blow != value)
                {
                    _blow = value;
                    OnPropertyChanged("Blow");
                }
            }
        }


        public HeatedCleanerEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.HeatedCleaner;
        }


        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeightDummy, bool error = false)
        {
            IHeatedCleaner heatedCleaner = GetTester().HeatedCleaner;
            if (null != heatedCleaner)
            {
                // The heater is set before the air. Both are written on every run, so a false
                // value actively switches that part off.
                heatedCleaner.ApplyHeater(ApplyHeat);
                heatedCleaner.ApplyAir(Blow);
            }
            else
            {
                Trace.WriteLine("heatedCleaner = null");
            }
        }

        public override string ToString()
        {
            // The heading uses CommandType as formatted rather than TypeName, followed by each
            // flag's name and value.
            return string.Format("{0} entry, {1}: {2}, {3}: {4}",
                this.CommandType, nameof(ApplyHeat), ApplyHeat, nameof(Blow), Blow);
        }
    }
}
