namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An algorithm that finds the Z position of optimal focus.
    /// </summary>
    public interface IFindzPosOptimalFocus
    {
    }
}
