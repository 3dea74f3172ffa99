using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Database;
using WELRORA.CoreCondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The method jobs: the tester's methods as the program composes them (MEF, the modules of the
    /// shipped PC configuration), a calibration with them, and methods in the database.
    /// </summary>
    [Collection("Database")]
    public class MethodJobsTests
    {
        private static readonly DataRepository Repository = Database.TemporaryDatabase.Open();

        /// <summary>
        /// The method types as MEF composes the program's MethodTypesList (ImportMany IMethod). Mono
        /// cannot read every type of the devices module (the tester names WPF types), so the
        /// catalog holds its method parts.
        /// </summary>
        private static List<IMethod> ComposeMethodTypes()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(SimulatedBondTestMethod), typeof(SimulatedWeightCalibrationMethod))))
            {
                return container.GetExportedValues<IMethod>().ToList();
            }
        }

        [Fact]
        public void CalibrationWithWeightsFindsTheComposedCalibrationMethodAndFitsTheLifts()
        {
            var calibration = new CalibrationMeasurements(new User { Name = "calibrator" }, Repository);
            calibration.InitCalibrationMeasurements(null, CalibrationTypes.Weight, ComposeMethodTypes());
            var method = Assert.IsAssignableFrom<IMethodCalibration>(calibration.calibrationmethod);

            // Add weight for 1 N and 2 N (the second with a compensation), two lifts each; the
            // sensor reads 1000 counts per newton of the compensated weight.
            const double countsPerNewton = 1000;
            foreach (var weight in new[] { Tuple.Create("set A", 1.0, 1.0), Tuple.Create("set B", 2.0, 1.01) })
            {
                method.Prepare(weight.Item1, weight.Item2, weight.Item3);
                method.GetSetPointValue(null, out double? setpoint, out double factor, out string weightset);
                method.Init();
                for (int lift = 1; lift <= 2; lift++)
                {
                    method.GetComparerAndWeighset(out double comparer, out string liftWeightset, out double compensation);
                    Assert.Equal(weightset, liftWeightset);
                    calibration.AddCalibrationMeasurement(comparer, comparer, factor, liftWeightset, lift, comparer * compensation * countsPerNewton, 23, 2300);
                }
                Assert.Equal(weight.Item2, setpoint);
            }

            // The linear fit through the origin over the averaged weights, as the Calculate button
            // makes it: one newton per 1000 counts.
            var points = calibration.calibrationmeasurements.GroupBy(m => m.setpointvalue)
                .Select(g => Tuple.Create(g.Average(m => m.compvalue), g.Average(m => m.ADC))).ToList();
            Assert.Equal(new[] { 1.0, 2.02 }, points.Select(p => Math.Round(p.Item1, 9)));
            var x = new double[2, points.Count + 1];
            var y = new double[points.Count + 1];
            var w = new double[points.Count + 1];
            w[0] = double.MaxValue;
            x[0, 0] = 1;
            for (int i = 0; i < points.Count; i++)
            {
                x[0, i + 1] = 1;
                x[1, i + 1] = points[i].Item2;
                y[i + 1] = points[i].Item1;
                w[i + 1] = 1 / points[i].Item2;
            }
            var regression = new LinearRegression();
            Assert.True(regression.Regress(y, x, w));
            Assert.Equal(1 / countsPerNewton, regression.C[1], 12);
        }

        [Fact]
        public void MethodStoredInTheDatabaseIsReadBackForTheSampleDefinitionWithItsSettings()
        {
            var prototype = ComposeMethodTypes().OfType<SimulatedBondTestMethod>().Single();
            var method = (SimulatedBondTestMethod)prototype.GetSampleMethod();
            method.Name = "shear 0.2";
            method.SampleSize = 8;
            method.FixedSampleSize = true;
            method.UpperLimit = 0.2;
            var row = (METH_Methods)Repository.InsertMethod(method);

            var automation = new MACR_Automations { MACR_AutomationName = "with method" };
            Repository.MACR_Automations.Add(automation);
            Repository.SavePendingChanges();
            Repository.MACR_SampleDefinitions.Add(new MACR_SampleDefinitions { MACR_AutomationNr = automation.MACR_AutomationNr, MACR_DefinitionNr = 1, MACR_MethodNr = row.METH_MethodNr });
            var services = new AutomationModelServicesForDatabase();
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);

            services.GetSampleDefinition(0, out int _, out string _, out IMethod stored, out int? _, out long? _, out double? _);

            var read = Assert.IsType<SimulatedBondTestMethod>(stored);
            Assert.Equal("shear 0.2", row.METH_MethodName);
            Assert.Equal(new object[] { "shear 0.2", 8, true, 0.1, 0.2 }, new object[] { read.Name, read.SampleSize, read.FixedSampleSize, read.LowerLimit, read.UpperLimit });
            Assert.True(read.SPCWarnings.CheckIfValuesAreFail(new[] { new TestResultSingleDouble { Value = 0.25 } }, 1));
        }

        [Fact]
        public void CalibrationGraphReadsTheLiftWrittenAsMeasurementFile()
        {
            var method = new SimulatedWeightCalibrationMethod { Name = "weights", Setpoint = 2, WeightSet = "set B" };
            var measurement = (SimulatedMeasurement)method.GetEmptyMethodMeasurement(null, method, null, DateTimeOffset.Now);
            measurement.User = new User { Name = "calibrator" };
            measurement.TestPosition = new Position { x = 0.01, z = 0.005 };
            measurement.SensorTemperatureADC = 2300;
            measurement.TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.CalibrationForcePeakValue, Value = 2002.5 });
            string file = Path.Combine(Path.GetTempPath(), BaseMeasurement.SuggestFileNameMeasurement(2000, 1));

            XmlUtils.XmlWriteWithTypeInfoFile(file, "Measurement", measurement);
            var read = Assert.IsType<SimulatedMeasurement>(Repository.MeasurementReadDetailsFromFilePath(file, true));
            File.Delete(file);

            var result = Assert.IsType<TestResultSingleDouble>(Assert.Single(read.TestResults));
            Assert.Equal(new object[] { TestResultType.CalibrationForcePeakValue, 2002.5, "calibrator", 2300.0 }, new object[] { result.TestResultType, result.Value, read.User.Name, read.SensorTemperatureADC });
            Assert.Equal(measurement.TestPosition, read.FindTestPosition());
            var readMethod = Assert.IsType<SimulatedWeightCalibrationMethod>(read.Method);
            Assert.Equal(new object[] { "weights", 2.0, "set B" }, new object[] { readMethod.Name, readMethod.Setpoint, readMethod.WeightSet });
        }
    }
}
