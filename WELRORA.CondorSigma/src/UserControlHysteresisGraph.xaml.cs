/*
 * Draws one test result type of a measurement on a canvas, from its details or its database row.
 * With error bars, each result's lower and upper limits are looked up in the database. The canvas
 * is redrawn from the stored lists whenever its size changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;

namespace WELRORA.MeasurementResultStatistics
{
    /// <summary>
    /// The graph of a measurement given as its details or as its database row (the details are
    /// then read from the results folder). With error bars, each result shows the limits it was
    /// checked against.
    /// </summary>
    public partial class UserControlHysteresisGraph : UserControl
    {
        private readonly List<double> _values;
        private readonly List<Tuple<double?, double?>> _limits;
        private readonly bool _showLabels;

        public UserControlHysteresisGraph(IMeasurement measurement, MEAS_Measurements meas, string fileName, TestResultType testResultType, MeasurementGraphOutput output, bool showErrorBars, bool showLabels)
        {
            InitializeComponent();
            _showLabels = showLabels;
            IDataRepository repository = DataRepository.GetInstance();
            // Details given directly win; only a row alone makes a read from the results folder.
            if (measurement == null && meas != null)
            {
                var machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
                measurement = repository.MeasurementReadDetails(machineParameters.ResultsDir, meas);
            }
            var results = MeasurementGraphPlot.Results(measurement, testResultType);
            _values = results.Select(r => r.Value).ToList();
            // Without error bars or a row, _limits stays null and is passed to Draw as null.
            if (showErrorBars && meas != null)
            {
                _limits = results.Select(r =>
                {
                    // One lookup per result, by sample, measurement number and result type; a
                    // missing result gives two null limits.
                    var mres = repository.GetMeasurementResult(meas.MEAS_SampleNr, meas.MEAS_MeasurementNr, (byte)r.TestResultType);
                    return Tuple.Create(mres?.MRES_LFL, mres?.MRES_UFL);
                }).ToList();
            }
            // A raw graph of "C:\r\m1.csv" is titled "m1.csv"; otherwise sample 12, measurement 3
            // gives "12 / 3", and no row gives the type's name.
            textTitle.Text = (output == MeasurementGraphOutput.RawGraph && fileName != null)
                ? Path.GetFileName(fileName)
                : (meas != null ? String.Format("{0} / {1}", meas.MEAS_SampleNr, meas.MEAS_MeasurementNr) : testResultType.ToString());
        }

        private void CanvasGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MeasurementGraphPlot.Draw(canvasGraph, _values, _limits, _showLabels);
        }
    }
}
