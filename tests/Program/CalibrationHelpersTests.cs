/*
 * Tests the temperature calibration steps in order. DetermineTempADCandForceADCAverages averages
 * the lifts of each run and normalises the forces. GetCoefficients fits factor0 and factor1 to
 * those values. VerifyTemperatureCalibration throws CalibrationException when the coefficients do
 * not bring the runs together.
 */
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Calibration;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The temperature calibration of a force sensor as the Calculate button does it: average the
    /// runs, fit the coefficients, verify them.
    /// </summary>
    public class CalibrationHelpersTests
    {
        /// <summary>
        /// Run averages at 1001 and 2001 temperature ADC, with forces 2 % apart (20405.1 / 20005 =
        /// 1.02).
        /// </summary>
        private static readonly double[] RunTemperatureADCs = { 1001, 2001 };
        private static readonly double[] RunForceADCs = { 20005, 20405.1 };

        private static TemperatureMeasurement Lift(string run, double temperatureADC, double adc)
        {
            return new TemperatureMeasurement { weightset = run, temperatureADC = temperatureADC, ADC = adc };
        }

        [Fact]
        public void TemperatureCalibrationAveragesTheRunsAndVerifiesTheFittedCoefficients()
        {
            // Run 1 has two lifts, which average to temperature 1001 and force 20005. Runs 2 and 3
            // have one lift each.
            var lifts = new[] { Lift("Run 1", 1000, 20000), Lift("Run 1", 1002, 20010), Lift("Run 2", 2001, 20205.05), Lift("Run 3", 3001, 20405.1) };

            CalibrationHelpers.DetermineTempADCandForceADCAverages(lifts, out double[] temperatures, out double[] normalised, out double[] forces);

            Assert.Equal(new double[] { 1001, 2001, 3001 }, temperatures);
            Assert.Equal(new double[] { 20005, 20205.05, 20405.1 }, forces);
            // Forces are divided by the first run's force: 20205.05 / 20005 = 1.01 and 20405.1 /
            // 20005 = 1.02.
            Assert.Equal(1, normalised[0]);
            Assert.Equal(1.01, normalised[1], 9);
            Assert.Equal(1.02, normalised[2], 9);

            new CalculateCoefficientsTemperatureCalibrationForceSensor().GetCoefficients(temperatures, normalised, out double factor0, out double factor1);
            CalibrationHelpers.VerifyTemperatureCalibration(temperatures, forces, factor0, factor1);
            // The force rises 1 % per 1000 temperature ADC counts, so the expected slope is 0.01 /
            // 1000 = 0.00001.
            Assert.Equal(0.00001, factor1, 9);
        }

        [Fact]
        public void TemperatureCalibrationRejectsCoefficientsThatDoNotCorrectTheRuns()
        {
            // No correction leaves the runs 2 % apart, over the 1 % allowed; a gain of 0 or below is refused.
            var spread = Assert.Throws<CalibrationException>(() => CalibrationHelpers.VerifyTemperatureCalibration(RunTemperatureADCs, RunForceADCs, 1, 0));
            Assert.Equal(ApplicationErrors.CalibrationTemperatureVerificationFailed, spread.ErrorCode);

            // A negative gain is expected to be refused as well.
            Assert.Throws<CalibrationException>(() => CalibrationHelpers.VerifyTemperatureCalibration(RunTemperatureADCs, RunForceADCs, 1, -0.0005));
        }
    }
}
