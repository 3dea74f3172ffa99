using System;
using System.Windows;
using WELRORA.SigmaInterfaces;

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

        /// <summary>
        /// The highest force the sensor may measure, in newton.
        /// </summary>
        double MaxValue { get; }

        /// <summary>
        /// The assembly's information for the operator; displayLevel sets how much detail is shown,
        /// readOnly whether it can be edited (the user's rights permitting).
        /// </summary>
        UIElement GetUIElementSensorAssemblyInfoOperator(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool readOnly);

        string GetSensorSerialNumber();

        /// <summary>
        /// The sensor interface type, e.g. IShearSensor or IPullSensor.
        /// </summary>
        Type GetSensorType();
    }
}
