using System;
using System.Collections.Generic;
using System.IO;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma.Properties;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The configuration and state of the machine as the program's parts see it: the logged-in
    /// user, the data folders, the software settings (kept in Properties.Settings), the PC
    /// configuration (<see cref="Config"/>) and the result code being graded.
    /// </summary>
    public class MachineParameters : SimpleINotifyPropertyChangedImplementation, IMachineParameters
    {
        private readonly object _configLock = new object();
        private PCConfig _config;
        private User _currentUser;
        private IDetermineConcentricityCorrectionParameters _selectedAlgorithmToDetermineConcentricityCorrectionParameters;

        /// <summary>
        /// Raised when another user logs in (or the user logs out).
        /// </summary>
        public event EventHandler<UserChangedEventArgs> UserChanged;

        public User CurrentUser
        {
            get { return _currentUser; }
            set
            {
                if (!ReferenceEquals(_currentUser, value))
                {
                    _currentUser = value;
                    OnPropertyChanged(nameof(CurrentUser));
                    UserChanged?.Invoke(this, new UserChangedEventArgs(value));
                }
            }
        }

        public IEvaluator Evaluator { get; set; }

        public string AdditionalInfoForMeasurement { get; set; }

        /// <summary>
        /// The image processing for wires and grading; null on a PC without it.
        /// </summary>
        public IWireDetect WireDetect { get; private set; }

        /// <summary>
        /// The method types the program offers; null until they are known.
        /// </summary>
        public List<IMethod> AvailableMethodTypes { get; private set; }

        #region PC configuration and folders

        /// <summary>
        /// The file of the PC configuration.
        /// </summary>
        public string ConfigFile => Path.Combine(Utils.BaseDir, "PCConfig.xml");

        /// <summary>
        /// The PC configuration, read from <see cref="ConfigFile"/> at first use.
        /// </summary>
        public PCConfig Config
        {
            get
            {
                lock (_configLock)
                {
                    return _config ?? (_config = PCConfig.Load(ConfigFile));
                }
            }
        }

        /// <summary>
        /// The folder where pictures are kept; the default folder until one is chosen.
        /// </summary>
        public string PictureDir
        {
            get { return FolderOrDefault(Settings.Default.PictureDir, "Pictures"); }
            set { SetSetting(nameof(PictureDir), value); }
        }

        /// <summary>
        /// The folder where the measurement result files are kept; the default folder until one is chosen.
        /// </summary>
        public string ResultsDir
        {
            get { return FolderOrDefault(Settings.Default.ResultsDir, "Results"); }
            set { SetSetting(nameof(ResultsDir), value); }
        }

        /// <summary>
        /// The graphs of the calibration lifts.
        /// </summary>
        public string CalResultsDir => Path.Combine(Utils.BaseDir, "CalibrationResults");

        /// <summary>
        /// The working folder of the image processing (e.g. halcon.png, the picture being graded).
        /// </summary>
        public string HalconDir => Path.Combine(Utils.BaseDir, "Halcon");

        /// <summary>
        /// The report templates (.mrt).
        /// </summary>
        public string ReportDir => Path.Combine(Utils.BaseDir, "Reports");

        /// <summary>
        /// The pictures shown with result codes.
        /// </summary>
        public string ResultcodeImagesDir => Path.Combine(Utils.BaseDir, "ResultcodeImages");

        #endregion

        #region Software settings

        public string MeasurementsReportName
        {
            get { return Settings.Default.MeasurementsReportName; }
            set { SetSetting(nameof(MeasurementsReportName), value); }
        }

        public string GRRReportName
        {
            get { return Settings.Default.GRRReportName; }
            set { SetSetting(nameof(GRRReportName), value); }
        }

        public string CalibrationReportName
        {
            get { return Settings.Default.CalibrationReportName; }
            set { SetSetting(nameof(CalibrationReportName), value); }
        }

        /// <summary>
        /// In a grading run, grading a measurement moves on to the next one at once.
        /// </summary>
        public bool QuickGrading => Settings.Default.QuickGrading;

        /// <summary>
        /// A grading run may be cancelled before all measurements are graded.
        /// </summary>
        public bool CancelGradingRun => Settings.Default.CancelGradingRun;

        /// <summary>
        /// After a measurement no result code is preselected, so the operator must choose one.
        /// </summary>
        public bool ResultcodeNotPreselected => Settings.Default.ResultcodeNotPreselected;

        /// <summary>
        /// The name of the chosen method to determine the concentricity correction; empty when none is chosen.
        /// </summary>
        public string SelectedAlgorithmToDetermineConcentricityCorrectionParameter => Settings.Default.SelectedAlgorithmToDetermineConcentricityCorrectionParameter;

        /// <summary>
        /// The chosen method to determine the concentricity correction; its name is kept in the settings.
        /// </summary>
        public IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters
        {
            get { return _selectedAlgorithmToDetermineConcentricityCorrectionParameters; }
            set
            {
                if (!ReferenceEquals(_selectedAlgorithmToDetermineConcentricityCorrectionParameters, value))
                {
                    _selectedAlgorithmToDetermineConcentricityCorrectionParameters = value;
                    // No choice (e.g. a stored name that is no longer available) keeps the stored name.
                    if (value != null)
                    {
                        SetSetting(nameof(SelectedAlgorithmToDetermineConcentricityCorrectionParameter), value.Name);
                    }
                    OnPropertyChanged(nameof(SelectedAlgorithmToDetermineConcentricityCorrectionParameters));
                }
            }
        }

        #endregion

        #region Grading

        /// <summary>
        /// The result code chosen for the measurement being graded; null when none is chosen.
        /// </summary>
        public ISPCResultcode ResultCode { get; set; }

        /// <summary>
        /// The percentage that goes with <see cref="ResultCode"/>, 0 to 100; null when the code has none.
        /// </summary>
        public byte? ResultcodePercentage { get; set; }

        #endregion

        /// <summary>
        /// The file type of measurement pictures, without the dot.
        /// </summary>
        public string PictureExtension { get; set; } = "png";

        public string GetPictureExtension()
        {
            return PictureExtension;
        }

        /// <summary>
        /// A new file in the picture folder, named after the current time.
        /// </summary>
        public string SuggestMediaFilename()
        {
            return Path.Combine(PictureDir, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "." + GetPictureExtension());
        }

        /// <summary>
        /// The positions, offsets and tool counter kept for the sensor, made the first time the
        /// sensor is asked for; null for a sensor without a serial number.
        /// </summary>
        public SensorSpecificStorage GetSensorSpecificStorage(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return null;

            var storages = Config.SensorSpecificStorages;
            lock (storages)
            {
                if (!storages.TryGetValue(serialNumber, out SensorSpecificStorage storage))
                {
                    storage = new SensorSpecificStorage();
                    storages.Add(serialNumber, storage);
                }
                return storage;
            }
        }

        public ISensorSpecificInfo GetSensorSpecificInfo(string sensorSerialNumber)
        {
            return GetSensorSpecificStorage(sensorSerialNumber);
        }

        /// <summary>
        /// Stores the sensor storages (with the tool counters) in the PC configuration.
        /// </summary>
        public void SaveSensorSpecificInfo()
        {
            Config.Store();
        }

        /// <summary>
        /// The chosen folder, or the named folder under the program's data folder when none is chosen.
        /// </summary>
        private static string FolderOrDefault(string folder, string defaultName)
        {
            return string.IsNullOrEmpty(folder) ? Path.Combine(Utils.BaseDir, defaultName) : folder;
        }

        /// <summary>
        /// Sets the user setting of the same name and saves the settings at once.
        /// </summary>
        private void SetSetting(string name, string value)
        {
            if ((string)Settings.Default[name] != value)
            {
                Settings.Default[name] = value;
                Settings.Default.Save();
                OnPropertyChanged(name);
            }
        }
    }
}
