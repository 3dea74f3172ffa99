using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit in which masses (stored in kilogram, e.g. calibration weights) are shown to the
    /// user; used by <see cref="FormatterMassToUserPreference"/>.
    /// </summary>
    public static class UnitMassPreset
    {
        public static string Unit { get; set; } = "g";

        /// <summary>
        /// The shown value per stored value.
        /// </summary>
        public static double Factor { get; set; } = 1000.0;

        public static int Decimals { get; set; } = 1;
    }

    /// <summary>
    /// Formats masses (stored in kilogram) in the unit of <see cref="UnitMassPreset"/>.
    /// </summary>
    public class FormatterMassToUserPreference : FormatterToUserPreferenceBase
    {
        protected override double Factor => UnitMassPreset.Factor;

        protected override int Decimals => UnitMassPreset.Decimals;
    }

    /// <summary>
    /// Turns a force (newton) into the mass (kilogram) whose weight it is under standard gravity;
    /// null for no value.
    /// </summary>
    public class CalculateFromForcetoMassToUserPreference
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / SiUnitsBase.NewtonPerKilogramForce;
        }
    }
}
