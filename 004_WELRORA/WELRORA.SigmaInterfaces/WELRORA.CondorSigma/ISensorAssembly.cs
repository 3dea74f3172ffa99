using System;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor with its cartridge as mounted on a measurement unit position.
    /// </summary>
    public interface ISensorAssembly
    {
        string Name { get; }

        ISensor Sensor { get; }

        bool IsValid();

        /// <summary>
        /// The force range in newton.
        /// </summary>
        double GetForceRange();

        string GetSensorSerialNumber();

        /// <summary>
        /// The sensor interface type, e.g. IShearSensor or IPullSensor.
        /// </summary>
        Type GetSensorType();
    }
}
