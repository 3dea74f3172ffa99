namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A simulated light curtain.
    /// </summary>
    public interface IMockLightCurtain : ILightCurtain
    {
    }
}
