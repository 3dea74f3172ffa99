namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Offers the calibration properties of the program to the peripherals that need them.
    /// </summary>
    public interface ICalibrationPropertiesProvider
    {
    }
}
