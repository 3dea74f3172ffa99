using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Lists the serial numbers of the valid sensors mounted on the tester, so the operator can
    /// pick the one to use when the recipe's sensor cannot be found.
    /// </summary>
    public sealed class ViewModelSensorSerialNrSelection : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// The first serial number is preselected, so OK without a choice still returns a sensor.
        /// </summary>
        public ViewModelSensorSerialNrSelection(ITester tester)
        {
            var sensors = tester?.MeasurementUnit?.SensorAssemblies;
            SensorSerialNrs = sensors == null ? new List<string>() :
                sensors.Where(s => s != null && s.IsValid()).Select(s => s.GetSensorSerialNumber()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            SelectedSensorSerialNr = SensorSerialNrs.FirstOrDefault();
        }

        public List<string> SensorSerialNrs { get; private set; }

        private string _selectedSensorSerialNr;
        public string SelectedSensorSerialNr
        {
            get { return _selectedSensorSerialNr; }
            set
            {
                if (_selectedSensorSerialNr != value)
                {
                    _selectedSensorSerialNr = value;
                    OnPropertyChanged(nameof(SelectedSensorSerialNr));
                }
            }
        }
    }
}
