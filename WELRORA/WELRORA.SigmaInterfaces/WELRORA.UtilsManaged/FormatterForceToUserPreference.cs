namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Formats forces (stored in newton) in the unit of <see cref="UnitForcePreset"/>.
    /// </summary>
    public class FormatterForceToUserPreference : FormatterToUserPreferenceBase
    {
        protected override double Factor => UnitForcePreset.Factor;

        protected override int Decimals => UnitForcePreset.Decimals;
    }
}
