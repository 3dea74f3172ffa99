namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A sensor for shear tests.
    /// </summary>
    public interface IShearSensor : ISensor
    {
    }
}
