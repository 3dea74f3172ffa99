using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit in which lengths (stored in metres) are shown to the user; used by <see cref="FormatterLengthToUserPreference"/>.
    /// </summary>
    public static class UnitLengthPreset
    {
        /// <summary>
        /// The name of the unit shown, e.g. in "[µm]".
        /// </summary>
        public static string Unit { get; set; } = "µm";

        /// <summary>
        /// The shown value per stored value.
        /// </summary>
        public static double Factor { get; set; } = 1.0e6;

        /// <summary>
        /// The number of decimals shown.
        /// </summary>
        public static int Decimals { get; set; } = 1;

        /// <summary>
        /// The culture the values are formatted in.
        /// </summary>
        public static CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;

        public static string UnitInBrackets => "[" + Unit + "]";
    }
}
