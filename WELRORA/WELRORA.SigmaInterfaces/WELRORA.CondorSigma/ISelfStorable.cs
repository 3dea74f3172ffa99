namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A device that keeps its own data (e.g. a sensor assembly with calibration data in its EEPROM).
    /// </summary>
    public interface ISelfStorable
    {
        /// <summary>
        /// Writes the current data to the device's own storage.
        /// </summary>
        void Store();
    }
}
