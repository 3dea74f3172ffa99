using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit in which forces (stored in newton) are shown to the user; used by <see cref="FormatterForceToUserPreference"/>.
    /// </summary>
    public static class UnitForcePreset
    {
        /// <summary>
        /// The name of the unit shown, e.g. in "[N]".
        /// </summary>
        public static string Unit { get; set; } = "N";

        /// <summary>
        /// The shown value per stored value.
        /// </summary>
        public static double Factor { get; set; } = 1.0;

        /// <summary>
        /// The number of decimals shown.
        /// </summary>
        public static int Decimals { get; set; } = 2;

        /// <summary>
        /// The culture the values are formatted in.
        /// </summary>
        public static CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        public static string UnitInBrackets => "[" + Unit + "]";
    }
}
