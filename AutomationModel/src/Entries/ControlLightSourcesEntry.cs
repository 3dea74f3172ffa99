/*
 * Runs an editable automation step that, when executed, sets the tester's light intensity to
 * LightIntensity. The value is a plain double with change notification and no range check here.
 */
using System;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using System.Windows.Shapes;
using System.Globalization;
using Shape = System.Windows.Shapes.Shape;
using WELRORA.SigmaInterfaces;
using static AutomationModel.Services.AutomationServices;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ControlLightSourcesEntry : AutomationEntry
    {

        /// <summary>
        /// Defaults to 0, so a new entry executes with intensity 0 until it is edited.
        /// </summary>
        double _LightIntensity;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override string TypeName
        {
            get { return Resources.Control_light_sources; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public double LightIntensity
        {
            get { return _LightIntensity; }
            set
            {
                if (_LightIntensity != value)
                {
                    _LightIntensity = value;
                    OnPropertyChanged("LightIntensity");
                }
            }

        }

        public ControlLightSourcesEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ControlLightSources;
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The value is passed to the tester unchanged, and any scaling or limits are left to
            // the tester.
            GetTester().SetLightsIntensity(LightIntensity);
        }

        public override string ToString()
        {
            // Invariant culture fixes the decimal point, so 0.5 prints as "0.5" whatever the
            // system locale.
            return "Light source entry, light intensity: " + this.LightIntensity.ToString(CultureInfo.InvariantCulture);
        }
    }
}
