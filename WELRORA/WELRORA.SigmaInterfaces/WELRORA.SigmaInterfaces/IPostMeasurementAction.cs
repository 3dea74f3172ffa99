namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An action performed after each measurement.
    /// </summary>
    public interface IPostMeasurementAction
    {
    }
}
