namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Formats angles (stored in degrees) in the unit of <see cref="UnitAnglePreset"/>.
    /// </summary>
    public class FormatterAngleToUserPreference : FormatterToUserPreferenceBase
    {
        protected override double Factor => UnitAnglePreset.Factor;

        protected override int Decimals => UnitAnglePreset.Decimals;
    }
}
