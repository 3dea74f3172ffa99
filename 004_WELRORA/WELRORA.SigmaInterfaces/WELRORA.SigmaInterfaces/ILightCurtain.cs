namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The light curtain that guards the working area.
    /// </summary>
    public interface ILightCurtain
    {
        void TurnOn();
    }
}
