namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Formats lengths (stored in metres) in the unit of <see cref="UnitLengthPreset"/>.
    /// </summary>
    public class FormatterLengthToUserPreference : FormatterToUserPreferenceBase
    {
        protected override double Factor => UnitLengthPreset.Factor;

        protected override int Decimals => UnitLengthPreset.Decimals;
    }
}
