using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.Calibration
{
    /// <summary>
    /// The calibration of one sensor assembly: its settings (type, method, lifts), the weight and
    /// temperature lifts done and the calibration the sensor had before (kept for the report).
    /// Stored per sensor setting in the database; written as XML to see whether it changed.
    /// </summary>
    public class CalibrationMeasurements : INotifyPropertyChanged
    {
        private readonly ICalibrationRepository _repository;
        private CalibrationTypes _calibrationtype;
        private int _nroflifts = 5;
        private int _nrofprelifts = 2;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For the XmlSerializer.
        /// </summary>
        public CalibrationMeasurements()
        {
        }

        public CalibrationMeasurements(User user, ICalibrationRepository repository)
        {
            _repository = repository;
            username = user?.Name;
        }

        /// <summary>
        /// The user who made the calibration.
        /// </summary>
        public string username { get; set; }

        public string sensorassemblyname { get; set; }

        public string sensorserialnr { get; set; }

        public CalibrationTypes calibrationtype
        {
            get { return _calibrationtype; }
            set { _calibrationtype = value; OnPropertyChanged(nameof(calibrationtype)); }
        }

        /// <summary>
        /// The number of lifts stored per setpoint.
        /// </summary>
        public int nroflifts
        {
            get { return _nroflifts; }
            set { _nroflifts = value; OnPropertyChanged(nameof(nroflifts)); }
        }

        /// <summary>
        /// The lifts done before the stored ones (their results are dropped).
        /// </summary>
        public int nrofprelifts
        {
            get { return _nrofprelifts; }
            set { _nrofprelifts = value; OnPropertyChanged(nameof(nrofprelifts)); }
        }

        /// <summary>
        /// Piecewise linear (true) or polynomial calibration.
        /// </summary>
        public bool multisegment { get; set; }

        /// <summary>
        /// The number of the database method found for the sensor assembly.
        /// </summary>
        public int? calibrationmethodnr { get; set; }

        /// <summary>
        /// The method the lifts are done with.
        /// </summary>
        [XmlIgnore]
        public IMethod calibrationmethod { get; set; }

        /// <summary>
        /// The ADC accuracy of the tester the calibration was made for.
        /// </summary>
        public int accuracyinbits { get; set; }

        [XmlIgnore]
        public DateTimeOffset? startdatetime { get; set; }

        [XmlIgnore]
        public DateTimeOffset? finishdatetime { get; set; }

        [XmlElement("finishdatetime")]
        public string finishdatetimeText
        {
            get { return finishdatetime?.ToString("o"); }
            set { finishdatetime = string.IsNullOrEmpty(value) ? (DateTimeOffset?)null : DateTimeOffset.Parse(value); }
        }

        public BindingList<CalibrationMeasurement> calibrationmeasurements { get; set; } = new BindingList<CalibrationMeasurement>();

        public BindingList<TemperatureMeasurement> temperaturemeasurements { get; set; } = new BindingList<TemperatureMeasurement>();

        /// <summary>
        /// The force calibration the sensor had before this calibration was stored.
        /// </summary>
        public byte[] PreviousCalibrationData { get; set; }

        /// <summary>
        /// The temperature calibration the sensor had before this calibration was stored.
        /// </summary>
        public byte[] PreviousTemperatureCalibrationData { get; set; }

        /// <summary>
        /// Starts a new calibration of the sensor assembly: no lifts yet, the database method for
        /// the assembly, and a calibration method of the type (force gauge or weights) from the
        /// available method types.
        /// </summary>
        public void InitCalibrationMeasurements(ISensorAssembly sensorAssembly, CalibrationTypes type, IEnumerable<IMethod> availableMethodTypes)
        {
            calibrationtype = type;
            multisegment = type == CalibrationTypes.ForceGauge;
            calibrationmeasurements = new BindingList<CalibrationMeasurement>();
            temperaturemeasurements = new BindingList<TemperatureMeasurement>();
            finishdatetime = null;
            Set(sensorAssembly);
            calibrationmethodnr = sensorAssembly == null ? null : _repository?.GetFirstValidMethodforAssembly(sensorAssembly, false);
            IMethod prototype = availableMethodTypes?.FirstOrDefault(m => m is IMethodCalibration && (m is IMethodForceGaugeCalibration) == (type == CalibrationTypes.ForceGauge));
            // A fresh instance, so settings made for this calibration do not change the shared one.
            calibrationmethod = prototype?.GetType().GetConstructor(Type.EmptyTypes) != null ? (IMethod)Activator.CreateInstance(prototype.GetType()) : prototype;
            if (calibrationmethod == null)
            {
                Trace.WriteLine("No calibration method available for calibration type " + type);
            }
        }

        /// <summary>
        /// Records the sensor assembly the lifts are done on.
        /// </summary>
        public void Set(ISensorAssembly sensorAssembly)
        {
            if (sensorAssembly != null)
            {
                sensorassemblyname = sensorAssembly.Name;
                sensorserialnr = sensorAssembly.GetSensorSerialNumber();
            }
            startdatetime = DateTimeOffset.Now;
        }

        /// <summary>
        /// Records the ADC accuracy of the tester the calibration is made for.
        /// </summary>
        public void SetCalibrationTarget(int accuracyInBits)
        {
            accuracyinbits = accuracyInBits;
        }

        /// <summary>
        /// Checks the calibration was made for the ADC accuracy of this tester; a calibration made
        /// with another accuracy is reported and taken over for this one.
        /// </summary>
        public void VerifyTarget(int accuracyInBits)
        {
            if (accuracyinbits != accuracyInBits)
            {
                Trace.WriteLine(string.Format("Calibration of sensor {0} was made for {1} bits, the tester has {2} bits.", sensorserialnr, accuracyinbits, accuracyInBits));
                SetCalibrationTarget(accuracyInBits);
            }
        }

        public CalibrationMeasurement AddCalibrationMeasurement(double setpoint, double comparer, double factor, string weightset, int liftnr, double adc, double temperature, double temperatureAdc)
        {
            var measurement = new CalibrationMeasurement();
            Fill(measurement, setpoint, comparer, factor, weightset, liftnr, adc, temperature, temperatureAdc);
            calibrationmeasurements.Add(measurement);
            return measurement;
        }

        public TemperatureMeasurement AddTemperatureMeasurement(double setpoint, double comparer, double factor, string weightset, int liftnr, double adc, double temperature, double temperatureAdc)
        {
            var measurement = new TemperatureMeasurement();
            Fill(measurement, setpoint, comparer, factor, weightset, liftnr, adc, temperature, temperatureAdc);
            temperaturemeasurements.Add(measurement);
            return measurement;
        }

        private static void Fill(CalibrationMeasurement measurement, double setpoint, double comparer, double factor, string weightset, int liftnr, double adc, double temperature, double temperatureAdc)
        {
            measurement.setpoint = setpoint;
            measurement.setpointvalue = setpoint;
            measurement.compensation = factor;
            measurement.compvalue = comparer * factor;
            measurement.weightset = weightset;
            measurement.liftnr = liftnr;
            measurement.ADC = adc;
            measurement.temperature = temperature;
            measurement.temperatureADC = temperatureAdc;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
