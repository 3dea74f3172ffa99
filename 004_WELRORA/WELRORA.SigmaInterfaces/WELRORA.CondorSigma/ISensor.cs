namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A force sensor.
    /// </summary>
    public interface ISensor
    {
        string SerialNumber { get; }
    }
}
