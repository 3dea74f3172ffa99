using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A measurement made with a bond tester sensor: the method it ran and the sensor's temperature
    /// during the test.
    /// </summary>
    public interface IMeasurementRequiringBondTester : IMeasurement
    {
        IMethod Method { get; }

        /// <summary>
        /// The sensor temperature in °C.
        /// </summary>
        double SensorTemperature { get; }

        /// <summary>
        /// The sensor temperature as raw ADC counts.
        /// </summary>
        double SensorTemperatureADC { get; }
    }
}
