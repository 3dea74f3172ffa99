using System.Windows;

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// A tester's own fiducial search, with a control that shows its progress.
    /// </summary>
    public interface IFindFiducialAPI
    {
        UIElement GetUserControlFiducialRecognitionProgress();
    }
}
