/*
 * Runs an editable automation step that closes the tweezer. Execute unspreads through
 * TesterServices with the active run settings, brings the parent to tool position and then closes
 * the tweezer with ClosingForce. ForceControl and ClosingDistance are stored with change
 * notification and appear in ToString, while Execute reads only ClosingForce.
 */
using System;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    [Serializable]
    public class CloseTweezerEntry : AutomationEntry
    {
        /// <summary>
        /// Defaults: force control on, closing force 30.0 and closing distance 0.
        /// </summary>
        bool _forceControl = true;
        double _closingForce = 30.0d;
        double _closingDistance;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override string TypeName
        {
            get { return Resources.Close_tweezer; }
        }

        public bool ForceControl
        {
            get { return _forceControl; }
            set
            {
                // The setters raise PropertyChanged only when the value actually changes, so
                // assigning the same value is silent.
                if (value != _forceControl)
                {
                    _forceControl = value;
                    OnPropertyChanged("ForceControl");
                }
            }
        }

        public double ClosingForce
        {
            get { return _closingForce; }
            set
            {
                if (value != _closingForce)
                {
                    _closingForce = value;
                    OnPropertyChanged("ClosingForce");
                }
            }
        }

        public double ClosingDistance
        {
            get { return _closingDistance; }
            set
            {
                if (value != _closingDistance)
                {
                    _closingDistance = value;
                    OnPropertyChanged("ClosingDistance");
                }
            }
        } 

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public CloseTweezerEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CloseTweezer;
        }


		public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The order is unspread, then tool position, then close. Parent must be non-null,
            // because the parent and not this entry is moved to tool position.
            ITester tester = GetTester();
			TesterServices.UnSpread(tester, GetActiveRunSettings());
            Parent.ToolPosition(false);
            tester.CloseTweezer(ClosingForce);
        }

        public override string ToString()
        {
            // Values go through the user-preference unit formatters, so the text follows the
            // current force and length unit presets and their culture.
            FormatterForceToUserPreference forceuserpreference = new FormatterForceToUserPreference();
            FormatterLengthToUserPreference lengthuserpreference = new FormatterLengthToUserPreference();

            string forcecontrolmessage = string.Format("Force control, closing force is {0} {1}",
                forceuserpreference.Convert(ClosingForce, typeof(string), null, UnitForcePreset.Culture), UnitForcePreset.UnitInBrackets);
            string distancecontrolmessage = string.Format("Distance control, closing distance is {0} {1}",
                lengthuserpreference.Convert(ClosingDistance, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets);

            // ForceControl chooses which of the two messages is shown, for example false gives
            // "Close tweezer entry, Distance control, closing distance is ...".
            return "Close tweezer entry, " + (ForceControl ? forcecontrolmessage : distancecontrolmessage);
        }
    }
}
