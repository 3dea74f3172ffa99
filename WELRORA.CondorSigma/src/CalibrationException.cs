namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A force or temperature calibration cannot be calculated from the measurements taken; the
    /// code (one of the Calibration* values) says why.
    /// </summary>
    public class CalibrationException : CondorSigmaException
    {
        public CalibrationException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
        }
    }
}
