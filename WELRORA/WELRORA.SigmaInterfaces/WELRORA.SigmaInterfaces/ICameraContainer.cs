using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A driver that offers the cameras connected to the PC.
    /// </summary>
    public interface ICameraContainer
    {
        List<ICameraApi> GetAllCameras();
    }
}
