namespace WELRORA.Mock.Camera
{
    /// <summary>
    /// A container of simulated cameras; initialised before it is asked for its cameras.
    /// </summary>
    public interface IMockCameraContainer
    {
        void InitializeMockCameraContainer();
    }
}
