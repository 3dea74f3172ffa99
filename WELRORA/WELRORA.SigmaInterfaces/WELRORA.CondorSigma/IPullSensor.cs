namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor for pull tests.
    /// </summary>
    public interface IPullSensor : ISensor
    {
    }
}
