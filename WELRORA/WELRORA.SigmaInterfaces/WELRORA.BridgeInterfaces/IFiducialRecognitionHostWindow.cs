namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// A camera control that can follow (track) a fiducial in the live picture.
    /// </summary>
    public interface IFiducialRecognitionHostWindow
    {
        void EnableFiducialTracking();

        void DisableFiducialTracking();
    }
}
