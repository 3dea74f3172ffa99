/*
 * Shows one measurement's numeric results as a scaled line graph on a canvas. The constructor
 * gathers the results once and keeps their values. When error bars are asked for and the
 * measurement's method has SPC warnings, it also keeps a lower and upper limit per result, looked
 * up by that result's type. Every canvas size change hands these stored lists to
 * MeasurementGraphPlot.Draw. Draw clears the canvas and builds it again from nothing, so resizing
 * never leaves stale shapes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WELRORA.SigmaInterfaces;

namespace WELRORA.MeasurementResultStatistics
{
    /// <summary>
    /// The graph of one measurement: its numeric results in the order measured, all of them for
    /// <see cref="TestResultType.Raw"/>, else those of the type asked for. With error bars, each
    /// result shows the limits its method sets for it.
    /// </summary>
    public partial class UserControlMeasurementGraph : UserControl
    {
        private readonly List<double> _values;
        /// <summary>
        /// Stays null when error bars are off or there are no SPC warnings; Draw then draws no bars
        /// and scales to the values alone.
        /// </summary>
        private readonly List<Tuple<double?, double?>> _limits;
        private readonly bool _showLabels;

        public UserControlMeasurementGraph(IMeasurement measurement, string fileName, TestResultType testResultType, MeasurementGraphOutput output, bool showErrorBars, bool showLabels)
        {
            InitializeComponent();
            var results = MeasurementGraphPlot.Results(measurement, testResultType);
            _values = results.Select(r => r.Value).ToList();
            SPCWarnings warnings = (measurement as IMeasurementRequiringBondTester)?.Method?.SPCWarnings;
            if (showErrorBars && warnings != null)
            {
                _limits = results.Select(r => Tuple.Create(Limit(warnings.LowerLimits, r.TestResultType), Limit(warnings.UpperLimits, r.TestResultType))).ToList();
            }
            _showLabels = showLabels;
            // A raw graph with a file name is titled by the file name without its folder; any
            // other graph is titled by the result type.
            textTitle.Text = (output == MeasurementGraphOutput.RawGraph && fileName != null) ? System.IO.Path.GetFileName(fileName) : testResultType.ToString();
        }

        private void CanvasGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MeasurementGraphPlot.Draw(canvasGraph, _values, _limits, _showLabels);
        }

        private static double? Limit(Dictionary<TestResultType, double> limits, TestResultType testResultType)
        {
            // A type with no limit gives null, and Draw skips the bar for that result.
            return limits.TryGetValue(testResultType, out double limit) ? limit : (double?)null;
        }
    }

    /// <summary>
    /// Draws values as a line through points on a canvas scaled to fit, with optional limit bars.
    /// </summary>
    internal static class MeasurementGraphPlot
    {
        private const double Margin = 10;

        /// <summary>
        /// The numeric results of the measurement that are drawn: all for <see cref="TestResultType.Raw"/>,
        /// else those of the type.
        /// </summary>
        public static List<TestResultSingleDouble> Results(IMeasurement measurement, TestResultType testResultType)
        {
            // A null measurement or a null result list gives an empty list, and the graph stays
            // blank.
            if (measurement?.TestResults == null)
            {
                return new List<TestResultSingleDouble>();
            }
            return measurement.TestResults
                .Where(r => testResultType == TestResultType.Raw || r.TestResultType == testResultType)
                .OfType<TestResultSingleDouble>()
                .ToList();
        }

        /// <param name="limits">Per value its lower and upper limit (either may be null); null for none.</param>
        public static void Draw(Canvas canvas, IList<double> values, IList<Tuple<double?, double?>> limits, bool showLabels)
        {
            canvas.Children.Clear();
            double width = canvas.ActualWidth - 2 * Margin;
            double height = canvas.ActualHeight - 2 * Margin;
            // Until layout gives the canvas more than twice the margin in both directions, nothing
            // is drawn; the next size change draws it.
            if (values.Count == 0 || width <= 0 || height <= 0)
            {
                return;
            }

            var all = new List<double>(values);
            if (limits != null)
            {
                // Limits take part in scaling even when only one side is set, so every limit fits
                // on screen.
                all.AddRange(limits.SelectMany(l => new[] { l.Item1, l.Item2 }).Where(v => v.HasValue).Select(v => v.Value));
            }
            // The range always includes zero, so the gray zero line at y(0) stays inside the plot.
            // For values 3 and 5 with height 100, min is 0, max is 5, y(5) is 10 and y(0) is 110.
            double min = Math.Min(0, all.Min());
            double max = Math.Max(0, all.Max());
            // When every value and limit is zero the range is 0, so 1 is used to avoid dividing by
            // zero.
            double range = (max - min) > 0 ? (max - min) : 1;
            // One value is centered; otherwise points spread evenly. For three values and width
            // 200, x is 10, 110 and 210.
            Func<int, double> x = i => Margin + (values.Count == 1 ? width / 2 : i * width / (values.Count - 1));
            Func<double, double> y = v => Margin + (max - v) * height / range;

            canvas.Children.Add(new Line { X1 = Margin, X2 = Margin + width, Y1 = y(0), Y2 = y(0), Stroke = Brushes.Gray, StrokeThickness = 1 });
            var line = new Polyline { Stroke = Brushes.Blue, StrokeThickness = 1.5 };
            for (int i = 0; i < values.Count; i++)
            {
                line.Points.Add(new Point(x(i), y(values[i])));
                // A bar is drawn only where both limits exist.
                if (limits != null && i < limits.Count && limits[i].Item1.HasValue && limits[i].Item2.HasValue)
                {
                    canvas.Children.Add(new Line { X1 = x(i), X2 = x(i), Y1 = y(limits[i].Item1.Value), Y2 = y(limits[i].Item2.Value), Stroke = Brushes.Red, StrokeThickness = 1 });
                }
                if (showLabels)
                {
                    var label = new TextBlock { Text = values[i].ToString("G4", CultureInfo.CurrentCulture), FontSize = 10 };
                    Canvas.SetLeft(label, x(i) + 2);
                    Canvas.SetTop(label, y(values[i]) - 14);
                    canvas.Children.Add(label);
                }
            }
            // The polyline is added last, so it is drawn above the zero line, the bars and the
            // labels.
            canvas.Children.Add(line);
        }
    }
}
