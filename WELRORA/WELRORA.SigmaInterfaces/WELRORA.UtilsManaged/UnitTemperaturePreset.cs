namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit in which temperatures are shown to the user.
    /// </summary>
    public static class UnitTemperaturePreset
    {
        public static string Unit { get; set; } = "°C";

        public static string UnitInBrackets => "[" + Unit + "]";
    }
}
