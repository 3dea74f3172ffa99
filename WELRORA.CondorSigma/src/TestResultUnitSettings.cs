using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The units test results are shown in: the user's force and length units go to the unit
    /// presets the formatters use, and the unit of the test result being shown follows its type.
    /// </summary>
    public static class TestResultUnitSettings
    {
        /// <summary>
        /// The unit of the test result being shown, e.g. "N"; empty for a raw value.
        /// </summary>
        public static string Unit { get; private set; } = string.Empty;

        /// <summary>
        /// The shown value per stored value of the test result being shown.
        /// </summary>
        public static double Factor { get; private set; } = 1.0;

        /// <summary>
        /// Takes over the user's units; a unit the program does not know keeps the current one.
        /// </summary>
        public static void SetUnitSettings(UnitSettings unitSettings)
        {
            if (unitSettings == null)
                return;

            if (unitSettings.ForceUnit != null && UnitSettings.ForceUnits.TryGetValue(unitSettings.ForceUnit, out double forceFactor))
            {
                UnitForcePreset.Unit = unitSettings.ForceUnit;
                UnitForcePreset.Factor = forceFactor;
            }

            if (unitSettings.LengthUnit != null && UnitSettings.LengthUnits.TryGetValue(unitSettings.LengthUnit, out double lengthFactor))
            {
                UnitLengthPreset.Unit = unitSettings.LengthUnit;
                UnitLengthPreset.Factor = lengthFactor;
            }
        }

        /// <summary>
        /// Sets <see cref="Unit"/> and <see cref="Factor"/> for a test result of the type: a force
        /// in the user's force unit, a raw value as it is.
        /// </summary>
        public static void SetUserUnitforTestResult(TestResultType testResultType)
        {
            switch (testResultType)
            {
                case TestResultType.CalibrationForcePeakValue:
                    Unit = UnitForcePreset.Unit;
                    Factor = UnitForcePreset.Factor;
                    break;
                default:
                    Unit = string.Empty;
                    Factor = 1.0;
                    break;
            }
        }
    }
}
