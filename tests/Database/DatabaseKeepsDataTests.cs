using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.CondorSigma.Database;
using WELRORA.CoreCondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using Xunit;

namespace CondorSigma.Tests.Database
{
    /// <summary>
    /// Points the repository at a new temporary folder, so no test touches the user's database.
    /// </summary>
    internal static class TemporaryDatabase
    {
        public static DataRepository Open()
        {
            DataRepository.DatabaseDirectory = Path.Combine(Path.GetTempPath(), "SPCDatabaseTest" + Guid.NewGuid().ToString("N"));
            return DataRepository.GetInstance();
        }
    }

    /// <summary>
    /// The database keeps its data in its file between starts; a run's measurements reach it.
    /// </summary>
    [Collection("Database")]
    public class DatabaseKeepsDataTests : IDisposable
    {
        private readonly DataRepository _repository = TemporaryDatabase.Open();

        public DatabaseKeepsDataTests()
        {
            _repository.CreateDatabase(Path.GetTempPath(), "(localdb)\\test", CancellationToken.None);
        }

        public void Dispose()
        {
            Directory.Delete(DataRepository.DatabaseDirectory, true);
        }

        private static SimulatedMeasurement Measurement(int sequenceNr, double force)
        {
            var measurement = new SimulatedMeasurement { SequenceNr = sequenceNr };
            measurement.TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Raw, Value = force });
            return measurement;
        }

        [Fact]
        public void TheAutomationProgramAndTheRunResultsAreReadBackAfterReopening()
        {
            MACR_Automations automation = _repository.InsertAutomation();
            var services = new AutomationModelServicesForDatabase();
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);
            byte[] program = { 4, 5, 6 };
            services.SaveAutomation(program);
            SAMP_Samples sample = _repository.InsertSample(null);
            _repository.AddMeasurement(DataRepository.DatabaseDirectory, sample.SAMP_SampNr, Measurement(1, 2.5), 0.5, null);
            _repository.CloseSample(sample);

            DataRepository.DatabaseDirectory = DataRepository.DatabaseDirectory;

            Assert.True(_repository.CheckIfAvailable());
            Assert.Equal(program, _repository.TryGetAutomation(automation.MACR_AutomationNr).MACR_Automation);
            services.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, null);
            Assert.False(services.CheckIfStorerageIsRequired(program));
            Assert.True(_repository.TryGetSampleFromNr(sample.SAMP_SampNr).SAMP_Closed);
            MRES_MeasurementResults result = _repository.GetMeasurementResult(sample.SAMP_SampNr, 1, (byte)TestResultType.Raw);
            Assert.Equal(new[] { 2.5, 0.5 }, new[] { result.MRES_Result, result.MRES_Correlation });
        }

        [Fact]
        public void ASamplesMeasurementsAreReadBackByTheNumbersTheRepositoryGave()
        {
            int first = _repository.InsertSample(null).SAMP_SampNr;
            int second = _repository.InsertSample(null).SAMP_SampNr;
            var limits = new SPCWarnings();
            limits.LowerLimits[TestResultType.Raw] = 1;
            _repository.AddMeasurement(DataRepository.DatabaseDirectory, second, Measurement(7, 3), 1, limits);
            _repository.AddMeasurement(DataRepository.DatabaseDirectory, second, Measurement(8, 4), 1, limits);

            List<MEAS_Measurements> measurements = _repository.GetMeasurementsForSampleNr(second);

            Assert.Equal(first + 1, second);
            Assert.Equal(new[] { 1, 2 }, measurements.Select(m => m.MEAS_MeasurementNr));
            IMeasurement details = _repository.MeasurementReadDetails(DataRepository.DatabaseDirectory, measurements[1]);
            Assert.Equal(8, details.SequenceNr);
            Assert.Equal(4, ((TestResultSingleDouble)details.TestResults[0]).Value);
            Assert.Equal(1, _repository.GetMeasurementResult(second, 2, (byte)TestResultType.Raw).MRES_LFL);
        }

        [Fact]
        public void ASensorsCalibrationSettingKeepsItsCalibrationMethodAfterReopening()
        {
            var calibration = new CalibrationMeasurements(new User { Name = "calibrator" }, _repository);
            calibration.InitCalibrationMeasurements(null, CalibrationTypes.Weight, new IMethod[] { new SimulatedWeightCalibrationMethod() });
            ((SimulatedWeightCalibrationMethod)calibration.calibrationmethod).Setpoint = 5;
            _repository.SSET_SensorSetting.Add(new SSET_SensorSetting { SSET_SensorSettingNr = 1, SSET_SensorAssemblyName = "Shear 50 N", SSET_CalibrationMeasurements = calibration });
            _repository.SavePendingChanges();

            DataRepository.DatabaseDirectory = DataRepository.DatabaseDirectory;

            CalibrationMeasurements read = _repository.GetCalibrationMeasurementsFromSensorSetting(_repository.SSET_SensorSetting.Single());
            Assert.Equal(5, Assert.IsType<SimulatedWeightCalibrationMethod>(read.calibrationmethod).Setpoint);
        }

        [Fact]
        public void AfterDeleteTheNextStartFindsNoDatabaseAndCreateMakesOne()
        {
            _repository.InsertAutomation();

            _repository.DeleteDatabase();
            DataRepository.DatabaseDirectory = DataRepository.DatabaseDirectory;

            Assert.False(_repository.CheckIfAvailable());
            Assert.Throws<System.Data.Entity.Core.EntityException>(() => _repository.GetDatabaseVersionNumber());
            Assert.True(_repository.CreateDatabase(Path.GetTempPath(), "(localdb)\\test", CancellationToken.None));
            Assert.Empty(_repository.GetAllAutomations());
            Assert.Equal(DataRepository.CurrentDatabaseVersion, _repository.GetDatabaseVersionNumber());
        }
    }
}
