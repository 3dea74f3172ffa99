namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A peripheral that needs the calibration properties of the program.
    /// </summary>
    public interface ICalibrationPropertiesConsumer
    {
        void SetCalibrationProperties(ICalibrationPropertiesProvider calibrationPropertiesProvider);
    }
}
