/*
 * Builds six name/value text rows for one measurement result and shows them in listResult. A
 * missing value shows as "-", and the correlation is the only number not scaled into the result
 * unit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.MeasurementResultStatistics
{
    /// <summary>
    /// Lists one result of a measurement: its type, the value, the correlation, the correlated
    /// value (MRES_Correlation × MRES_Result) and the limits it was checked against; values and
    /// limits in the unit of the result (TestResultUnitSettings).
    /// </summary>
    public partial class ListControlMeasurementResult : UserControl
    {
        public ListControlMeasurementResult(TestResultDefinition definition, ITestResult testResult, MRES_MeasurementResults measurementResult)
        {
            InitializeComponent();
            // The type comes from the definition when it gives one, else from the test result. The
            // value prefers a single-double test result over the stored MRES_Result. The
            // correlated value is null when either factor is null; for example, 1.02 × 10 gives
            // 10.2 before unit scaling.
            var rows = new List<KeyValuePair<string, string>>
            {
                Row("Result", (definition?.TestResultType ?? testResult.TestResultType).ToString()),
                Row("Value", FormatInUnit((testResult as TestResultSingleDouble)?.Value ?? measurementResult.MRES_Result)),
                Row("Correlation", Format(measurementResult.MRES_Correlation)),
                Row("Correlated value", FormatInUnit(measurementResult.MRES_Correlation * measurementResult.MRES_Result)),
                Row("LFL", FormatInUnit(measurementResult.MRES_LFL)),
                Row("UFL", FormatInUnit(measurementResult.MRES_UFL))
            };
            listResult.ItemsSource = rows;
        }

        private static KeyValuePair<string, string> Row(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>
        /// Six significant digits in the current culture, e.g. 12.3456789 shows as 12.3457.
        /// </summary>
        private static string Format(double? value)
        {
            return value.HasValue ? value.Value.ToString("G6", CultureInfo.CurrentCulture) : "-";
        }

        /// <summary>
        /// TrimEnd drops the trailing space when the unit text is empty.
        /// </summary>
        private static string FormatInUnit(double? value)
        {
            return value.HasValue ? (Format(value * TestResultUnitSettings.Factor) + " " + TestResultUnitSettings.Unit).TrimEnd() : "-";
        }
    }
}
