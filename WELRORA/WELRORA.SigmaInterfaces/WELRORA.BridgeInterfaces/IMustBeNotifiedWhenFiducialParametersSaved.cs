namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// Told by a camera control when the operator saves fiducial recognition parameters.
    /// </summary>
    public interface IMustBeNotifiedWhenFiducialParametersSaved
    {
        /// <summary>
        /// The saved exposure, recognition parameters and picture, and the found offset of the
        /// fiducial from the picture centre in meters.
        /// </summary>
        void FiducialParametersSaved(byte[] exposureParameters, byte[] fiducialRecognitionParameters, byte[] bitmap, double xOffset, double yOffset);
    }
}
