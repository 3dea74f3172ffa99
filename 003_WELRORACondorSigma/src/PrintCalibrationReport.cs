using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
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
    /// The calibration report. Its data is a data set with a table "Calibration" (one row: sensor,
    /// tester, user, settings, and the previous calibration when it is to be shown) and a table
    /// "Measurements" (a row per calibration measurement, a column per public field or property).
    /// It is printed from a preview, exported as XML, or its template (the calibration report
    /// file of the machine parameters) is opened for editing.
    /// </summary>
    public class PrintCalibrationReport
    {
        private Window _owner;
        private string _templateFile;
        private string _reportDir;

        /// <summary>
        /// The report data made by <see cref="Initialize{T}"/>.
        /// </summary>
        public DataSet ReportData { get; private set; }

        public void Initialize<T>(Window owner, ITester tester, IDataRepository repository, IMachineParameters machineParameters, MachineParameters settings,
            User user, CalibrationMeasurements calibrationMeasurements, IList<T> measurements, bool showPrevious) where T : CalibrationMeasurement
        {
            _owner = owner;
            _templateFile = settings.CalibrationReportName;
            _reportDir = settings.ReportDir;

            ReportData = new DataSet("CalibrationReport") { Locale = CultureInfo.InvariantCulture };

            var calibration = ReportData.Tables.Add("Calibration");
            var sensorAssembly = tester?.CurrentlyActiveSensorAssembly;
            var values = new List<Tuple<string, object>>
            {
                Tuple.Create("SensorAssembly", (object)sensorAssembly?.Name),
                Tuple.Create("SensorSerialNr", (object)sensorAssembly?.GetSensorSerialNumber()),
                Tuple.Create("Tester", (object)tester?.SerialNumber),
                Tuple.Create("User", (object)user?.Name),
                Tuple.Create("Finished", (object)calibrationMeasurements.finishdatetime),
                Tuple.Create("CalibrationType", (object)calibrationMeasurements.calibrationtype),
                Tuple.Create("Method", (object)calibrationMeasurements.calibrationmethod),
                Tuple.Create("MultiSegment", (object)calibrationMeasurements.multisegment),
                Tuple.Create("Lifts", (object)calibrationMeasurements.nroflifts),
                Tuple.Create("PreLifts", (object)calibrationMeasurements.nrofprelifts),
                Tuple.Create("PreviousCalibration", (object)(showPrevious && calibrationMeasurements.PreviousCalibrationData != null
                    ? Convert.ToBase64String(calibrationMeasurements.PreviousCalibrationData) : null))
            };
            foreach (var value in values)
            {
                calibration.Columns.Add(value.Item1, typeof(string));
            }
            calibration.Rows.Add(values.Select(v => v.Item2 == null ? null : Convert.ToString(v.Item2, CultureInfo.InvariantCulture)).ToArray());

            var table = ReportData.Tables.Add("Measurements");
            var members = typeof(T).GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => (m is FieldInfo f && IsSimple(f.FieldType)) || (m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)))
                .ToList();
            foreach (var member in members)
            {
                table.Columns.Add(member.Name, typeof(string));
            }
            foreach (var measurement in measurements ?? new List<T>())
            {
                table.Rows.Add(members.Select(m => Convert.ToString(m is FieldInfo f ? f.GetValue(measurement) : ((PropertyInfo)m).GetValue(measurement), CultureInfo.InvariantCulture)).ToArray());
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset);
        }

        /// <summary>
        /// Opens the report template with the program that edits it.
        /// </summary>
        public void LoadReportEditor()
        {
            if (String.IsNullOrEmpty(_templateFile) || !File.Exists(_templateFile))
            {
                Utils.MessageBoxImpl.MessageBoxShow(_owner, String.Format(Resources.F1_report_file_does_not_exist, _templateFile), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            Process.Start(new ProcessStartInfo(_templateFile) { UseShellExecute = true });
        }

        /// <summary>
        /// Shows the report in a preview from which it can be printed.
        /// </summary>
        public void LoadPrinterPreview()
        {
            if (ReportData == null || ReportData.Tables["Measurements"].Rows.Count == 0)
            {
                Utils.MessageBoxImpl.MessageBoxShow(_owner, Resources.No_data_available_to_print, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                return;
            }
            var document = new FlowDocument { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), FontSize = 12 };
            document.Blocks.Add(new Paragraph(new Run(Resources.Sensor_calibration)) { FontSize = 18 });
            foreach (DataTable dataTable in ReportData.Tables)
            {
                document.Blocks.Add(ToTable(dataTable));
            }
            var window = new Window
            {
                Title = Resources.Preview,
                Owner = _owner,
                Width = 900,
                Height = 700,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new FlowDocumentReader { Document = document, ViewingMode = FlowDocumentReaderViewingMode.Scroll }
            };
            window.ShowDialog();
        }

        private static Table ToTable(DataTable dataTable)
        {
            var table = new Table { CellSpacing = 0, BorderThickness = new Thickness(0.5), BorderBrush = System.Windows.Media.Brushes.Gray };
            var group = new TableRowGroup();
            var header = new TableRow { FontWeight = FontWeights.Bold };
            foreach (DataColumn column in dataTable.Columns)
            {
                header.Cells.Add(new TableCell(new Paragraph(new Run(column.ColumnName))));
            }
            group.Rows.Add(header);
            foreach (DataRow row in dataTable.Rows)
            {
                var tableRow = new TableRow();
                foreach (var item in row.ItemArray)
                {
                    tableRow.Cells.Add(new TableCell(new Paragraph(new Run(Convert.ToString(item, CultureInfo.CurrentCulture)))));
                }
                group.Rows.Add(tableRow);
            }
            table.RowGroups.Add(group);
            return table;
        }

        /// <summary>
        /// Writes the report data as XML (with its schema). Asks for the file unless
        /// <paramref name="toReportDir"/>: then it is written to the report folder, named after the
        /// current time.
        /// </summary>
        /// <returns>The file written; null when none was.</returns>
        public string ExportReportData(bool toReportDir)
        {
            if (ReportData == null)
            {
                return null;
            }
            string fileName = "CalibrationReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".xml";
            if (toReportDir)
            {
                Directory.CreateDirectory(_reportDir);
                fileName = Path.Combine(_reportDir, fileName);
            }
            else
            {
                var dialog = new SaveFileDialog { FileName = fileName, Filter = "XML (*.xml)|*.xml", InitialDirectory = Directory.Exists(_reportDir) ? _reportDir : null };
                if (dialog.ShowDialog(_owner) != true)
                {
                    return null;
                }
                fileName = dialog.FileName;
            }
            ReportData.WriteXml(fileName, XmlWriteMode.WriteSchema);
            return fileName;
        }
    }
}
