using WELRORA.CondorSigma;

namespace WELRORA.Mock.Camera
{
    /// <summary>
    /// A simulated camera whose image follows the X and Y axes of the tester.
    /// </summary>
    public interface IMockCameraApi
    {
        void InitializeCamera(IAxisLinear axisX, IAxisLinear axisY);
    }
}
