using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using StimulsoftReports;
using StimulsoftViewer;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// What a calibration report is made for.
    /// </summary>
    public enum ENReportModes
    {
        Printing,
        Exporting,
        Edit
    }

    /// <summary>
    /// The calibration report: the calibration report template (.mrt) of the machine parameters
    /// with the calibration, its measurements, the sensor, the tester and the user registered as
    /// its data. It is previewed (and printed from there), its data exported, or its template
    /// opened in the designer.
    /// </summary>
    public class PrintCalibrationReport
    {
        private Window _owner;
        private string _reportDir;
        private int _measurementCount;

        /// <summary>
        /// The report made by <see cref="Initialize{T}"/>.
        /// </summary>
        public Report Report { get; private set; }

        /// <summary>
        /// Loads the template (a missing one throws FileNotFoundException) and registers the data;
        /// the previous calibration only with showPrevious.
        /// </summary>
        public void Initialize<T>(Window owner, ITester tester, IDataRepository repository, IMachineParameters machineParameters, MachineParameters settings,
            User user, CalibrationMeasurements calibrationMeasurements, IList<T> measurements, bool showPrevious) where T : CalibrationMeasurement
        {
            _owner = owner;
            _reportDir = settings.ReportDir;
            _measurementCount = measurements?.Count ?? 0;
            if (String.IsNullOrEmpty(settings.CalibrationReportName) || !File.Exists(settings.CalibrationReportName))
            {
                throw new FileNotFoundException(String.Format(Resources.F1_report_file_does_not_exist, settings.CalibrationReportName), settings.CalibrationReportName);
            }
            Report = Report.Load(settings.CalibrationReportName);
            Report.RegData("Calibration", calibrationMeasurements);
            Report.RegData("Measurements", measurements);
            Report.RegData("Method", calibrationMeasurements.calibrationmethod);
            Report.RegData("SensorAssembly", tester?.CurrentlyActiveSensorAssembly);
            Report.RegData("Tester", tester?.SerialNumber);
            Report.RegData("User", user?.Name);
            Report.RegData("PreviousCalibration", showPrevious && calibrationMeasurements.PreviousCalibrationData != null
                ? Convert.ToBase64String(calibrationMeasurements.PreviousCalibrationData) : null);
        }

        /// <summary>
        /// Opens the report template in the designer.
        /// </summary>
        public void LoadReportEditor()
        {
            ReportWindow.ShowDesigner(_owner, Report);
        }

        /// <summary>
        /// Shows the report in a preview from which it can be printed.
        /// </summary>
        public void LoadPrinterPreview()
        {
            if (_measurementCount == 0)
            {
                Utils.MessageBoxImpl.MessageBoxShow(_owner, Resources.No_data_available_to_print, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }
            ReportWindow.ShowPreview(_owner, Report);
        }

        /// <summary>
        /// Exports the report data (XML, or text for a .txt file) to a file the user picks, offered
        /// in the report folder and named after the current time. The calibration screen passes
        /// false for <paramref name="toReportDir"/>.
        /// </summary>
        /// <returns>The file written; null when none was.</returns>
        public string ExportReportData(bool toReportDir)
        {
            var dialog = new SaveFileDialog { FileName = "CalibrationReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".xml", Filter = "XML (*.xml)|*.xml|Text (*.txt)|*.txt", InitialDirectory = Directory.Exists(_reportDir) ? _reportDir : null };
            if (dialog.ShowDialog(_owner) != true)
            {
                return null;
            }
            Report.Export(dialog.FileName);
            return dialog.FileName;
        }
    }
}
