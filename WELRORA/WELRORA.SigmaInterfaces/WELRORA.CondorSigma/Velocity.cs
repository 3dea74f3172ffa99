namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Move speeds per axis (x, y, z and p).
    /// </summary>
    public class Velocity : BaseXYZPVector
    {
    }
}
