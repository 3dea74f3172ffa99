using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma.Properties;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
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

        public MachineParameters()
        {
            // The database takes the automation's part of a barcode with the stored parser.
            DataRepository.GetInstance().AutomationBarcodeParser = Settings.Default.AutomationBarcodeParser;
        }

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

        /// <summary>
        /// At the start: with <see cref="StartupAsWelroraUser"/> and nobody logged in, the maker's
        /// service user of the database is logged in; otherwise <see cref="UserChanged"/> is raised
        /// for the current user (null when nobody is logged in), so the screens take its rights.
        /// </summary>
        public void SetUser()
        {
            if (CurrentUser == null && StartupAsWelroraUser)
            {
                User welroraUser = DataRepository.GetInstance().GetAllUserSettings().FirstOrDefault(u => u.IsWELRORAUser);
                if (welroraUser != null)
                {
                    CurrentUser = welroraUser;
                    return;
                }
            }
            UserChanged?.Invoke(this, new UserChangedEventArgs(CurrentUser));
        }

        /// <summary>
        /// Nobody may use the program before logging in.
        /// </summary>
        public static bool ForceLogin => Settings.Default.ForceLogin;

        /// <summary>
        /// The program starts with the maker's service user logged in.
        /// </summary>
        public bool StartupAsWelroraUser
        {
            get { return Settings.Default.StartupAsWelroraUser; }
            set { SetSetting(nameof(StartupAsWelroraUser), value); }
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

        /// <summary>
        /// The method types known to the program, including those of earlier starts; null until they are known.
        /// </summary>
        public List<MethodTypeCache> CachedMethodTypes { get; private set; }

        /// <summary>
        /// The SPC data exports the program offers; null until they are known.
        /// </summary>
        public List<ISPCDataExport> AvailableExportTypes { get; private set; }

        private IMethod _currentlySelectedMethod;

        /// <summary>
        /// The method chosen for testing; null when none is chosen.
        /// </summary>
        public IMethod CurrentlySelectedMethod
        {
            get { return _currentlySelectedMethod; }
            set
            {
                if (!ReferenceEquals(_currentlySelectedMethod, value))
                {
                    _currentlySelectedMethod = value;
                    OnPropertyChanged(nameof(CurrentlySelectedMethod));
                }
            }
        }

        #region Injected services

        public ILookupRecipeNameService LookupRecipeNameService { get; private set; }

        public IBarcodeScanner BarcodeScanner { get; private set; }

        public IDynamicCalibrationEvaluator DynamicCalibrationEvaluator { get; private set; }

        public ILookupMethodNameService LookupMethodNameService { get; private set; }

        public IExternalInputTrigger ExternalInputTrigger { get; private set; }

        public IPostMeasurementAction PostMeasurementAction { get; private set; }

        /// <summary>
        /// The host that loads wafers and is told about errors; null without one.
        /// </summary>
        public IWaferLoader RemoteHost { get; private set; }

        public IGraphEngine GraphEngine { get; private set; }

        public void Inject(ILookupRecipeNameService lookupRecipeNameService)
        {
            LookupRecipeNameService = lookupRecipeNameService;
        }

        public void Inject(IBarcodeScanner barcodeScanner)
        {
            BarcodeScanner = barcodeScanner;
        }

        public void Inject(IDynamicCalibrationEvaluator dynamicCalibrationEvaluator)
        {
            DynamicCalibrationEvaluator = dynamicCalibrationEvaluator;
        }

        public void Inject(ILookupMethodNameService lookupMethodNameService)
        {
            LookupMethodNameService = lookupMethodNameService;
        }

        public void Inject(IWireDetect wireDetect)
        {
            WireDetect = wireDetect;
        }

        public void Inject(IEvaluator evaluator)
        {
            Evaluator = evaluator;
        }

        public void Inject(IExternalInputTrigger externalInputTrigger)
        {
            ExternalInputTrigger = externalInputTrigger;
        }

        public void Inject(IPostMeasurementAction postMeasurementAction)
        {
            PostMeasurementAction = postMeasurementAction;
        }

        public void Inject(List<IMethod> methodTypes)
        {
            AvailableMethodTypes = methodTypes;
        }

        public void Inject(List<ISPCDataExport> exportTypes)
        {
            AvailableExportTypes = exportTypes;
        }

        public void Inject(List<MethodTypeCache> cachedMethodTypes)
        {
            CachedMethodTypes = cachedMethodTypes;
        }

        public void Inject(IWaferLoader remoteHost)
        {
            RemoteHost = remoteHost;
        }

        public void Inject(IGraphEngine graphEngine)
        {
            GraphEngine = graphEngine;
        }

        #endregion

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
        /// The program folder, where the data folders are.
        /// </summary>
        public string BaseDir => Utils.BaseDir;

        /// <summary>
        /// The files shipped with the program (firmware, report stylesheets).
        /// </summary>
        public string ResourceDir => Path.Combine(Utils.BaseDir, "Resources");

        /// <summary>
        /// Where backups are made by default, e.g. of the database before it is restored.
        /// </summary>
        public string AutomaticBackupsDir => Path.Combine(Utils.BaseDir, "AutomaticBackups");

        /// <summary>
        /// Where automations are exported to and imported from by default.
        /// </summary>
        public string AutomationDir => Path.Combine(Utils.BaseDir, "Automations");

        /// <summary>
        /// The reports printed automatically.
        /// </summary>
        public string AutoPrintDir => Path.Combine(Utils.BaseDir, "AutoPrint");

        /// <summary>
        /// The pictures shown with the fields of forms.
        /// </summary>
        public string FieldItemImagesDir => Path.Combine(Utils.BaseDir, "FieldItemImages");

        /// <summary>
        /// The map data of the XY table.
        /// </summary>
        public string XYTableMapDataDir => Path.Combine(Utils.BaseDir, "XYTableMapData");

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

        /// <summary>
        /// The data folders the program writes to.
        /// </summary>
        private IEnumerable<string> DataDirs => new[]
        {
            PictureDir, ResultsDir, CalResultsDir, HalconDir, ReportDir, ResultcodeImagesDir, AutomaticBackupsDir,
            AutomationDir, AutoPrintDir, FieldItemImagesDir, XYTableMapDataDir
        };

        /// <summary>
        /// Makes the data folders that do not exist yet; a folder that cannot be made (e.g. on a drive
        /// that is not there) is reported and left.
        /// </summary>
        public void CreateDirectories()
        {
            foreach (string dir in DataDirs)
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Empties the folders whose files belong to rows of the database (pictures of result codes
        /// and form fields, calibration graphs), once the database has been deleted. The chosen
        /// picture and result folders are left alone.
        /// </summary>
        public void CleanDirectoriesAssociatedWithDatabase()
        {
            foreach (string dir in new[] { ResultcodeImagesDir, FieldItemImagesDir, CalResultsDir })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Reports (without throwing) each data folder that is missing and the missing resource folder.
        /// </summary>
        public void SanityCheck()
        {
            foreach (string dir in DataDirs.Concat(new[] { ResourceDir }))
            {
                if (!Directory.Exists(dir))
                {
                    Utils.ReportError(new CondorSigmaException("The folder '" + dir + "' does not exist", ApplicationErrors.GeneralProblem));
                }
            }
        }

        /// <summary>
        /// Writes the PC configuration, the folders, the user and the composed modules into the
        /// configuration report (inside its PC element).
        /// </summary>
        public void ReportConfiguration(XmlWriter writer)
        {
            writer.WriteStartElement("MachineParameters");
            writer.WriteElementString("ConfigFile", ConfigFile);
            writer.WriteElementString("ResourceDir", ResourceDir);
            writer.WriteElementString("PictureDir", PictureDir);
            writer.WriteElementString("ResultsDir", ResultsDir);
            writer.WriteElementString("CurrentUser", CurrentUser?.Name ?? string.Empty);
            foreach (string path in MEFAssemblyNameAndPath.GetAllRelativePaths(Config.MEFAssembliesFixed)
                .Concat(SelectableMEFAssemblyNameAndPath.GetSelectedRelativePaths(Config.MEFAssembliesOptional)))
            {
                writer.WriteElementString("MEFAssembly", path);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Software settings

        /// <summary>
        /// Lists only the automations and sample definitions of this tester.
        /// </summary>
        public bool FilterOnTester
        {
            get { return Settings.Default.FilterOnTester; }
            set { SetSetting(nameof(FilterOnTester), value); }
        }

        /// <summary>
        /// Methods are kept in method groups (and the method groups screen is offered).
        /// </summary>
        public bool EnableMethodGroups
        {
            get { return Settings.Default.EnableMethodGroups; }
            set { SetSetting(nameof(EnableMethodGroups), value); }
        }

        /// <summary>
        /// The parser that takes the automation's part out of a scanned barcode, Base64-encoded as the
        /// database reads it; empty for none.
        /// </summary>
        public string AutomationBarcodeParser
        {
            get { return Settings.Default.AutomationBarcodeParser; }
            set
            {
                SetSetting(nameof(AutomationBarcodeParser), value);
                // The database takes the automation's part of a barcode with the same parser.
                DataRepository.GetInstance().AutomationBarcodeParser = value;
            }
        }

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

        /// <summary>
        /// The calibration report template (.mrt); the shipped template until one is chosen.
        /// </summary>
        public string CalibrationReportName
        {
            get { return FolderOrDefault(Settings.Default.CalibrationReportName, @"Resources\Reports\CalibrationReport.mrt"); }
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
        /// The file type of measurement pictures, without the dot, as the software settings choose it.
        /// </summary>
        public string GetPictureExtension()
        {
            return Settings.Default.IsPictureFormatPng ? "png" : "jpg";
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
        /// The chosen folder (or file), or the named one under the program's data folder when none is chosen.
        /// </summary>
        private static string FolderOrDefault(string folder, string defaultName)
        {
            return string.IsNullOrEmpty(folder) ? Path.Combine(Utils.BaseDir, defaultName) : folder;
        }

        /// <summary>
        /// Sets the user setting of the same name and saves the settings at once.
        /// </summary>
        private void SetSetting<T>(string name, T value)
        {
            if (!Equals(Settings.Default[name], value))
            {
                Settings.Default[name] = value;
                Settings.Default.Save();
                OnPropertyChanged(name);
            }
        }
    }
}
