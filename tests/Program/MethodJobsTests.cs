using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.CoreCondorSigma;
using WELRORA.SharedClasses.Calibration;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using Xunit;

namespace CondorSigma.Tests.Program
{
    /// <summary>
    /// The calibration finds its method among the method types the program composes.
    /// </summary>
    [Collection("Database")]
    public class MethodJobsTests
    {
        private static readonly DataRepository Repository = Database.TemporaryDatabase.Open();

        /// <summary>
        /// The method types as MEF composes them for the program's MethodTypesList (ImportMany
        /// IMethod), from a TypeCatalog of the devices module's method parts: Mono cannot read every
        /// type of that module (the tester names WPF types).
        /// </summary>
        private static List<IMethod> ComposeMethodTypes()
        {
            using (var container = new CompositionContainer(new TypeCatalog(typeof(SimulatedBondTestMethod), typeof(SimulatedWeightCalibrationMethod), typeof(SimulatedForceGaugeCalibrationMethod))))
            {
                return container.GetExportedValues<IMethod>().ToList();
            }
        }

        [Fact]
        public void CalibrationFindsAFreshComposedCalibrationMethodOfItsType()
        {
            List<IMethod> methodTypes = ComposeMethodTypes();
            var calibration = new CalibrationMeasurements(new User { Name = "calibrator" }, Repository);

            calibration.InitCalibrationMeasurements(null, CalibrationTypes.Weight, methodTypes);
            Assert.IsType<SimulatedWeightCalibrationMethod>(calibration.calibrationmethod);
            Assert.DoesNotContain(calibration.calibrationmethod, methodTypes);

            calibration.InitCalibrationMeasurements(null, CalibrationTypes.ForceGauge, methodTypes);
            Assert.IsType<SimulatedForceGaugeCalibrationMethod>(calibration.calibrationmethod);
        }
    }
}
