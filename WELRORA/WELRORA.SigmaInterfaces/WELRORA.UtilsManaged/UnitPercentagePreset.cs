namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit in which percentages are shown to the user.
    /// </summary>
    public static class UnitPercentagePreset
    {
        public static string Unit { get; set; } = "%";

        public static string UnitInBrackets => "[" + Unit + "]";
    }
}
