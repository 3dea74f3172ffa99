namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A chuck that clamps the substrate.
    /// </summary>
    public interface IClampableChuck
    {
    }
}
