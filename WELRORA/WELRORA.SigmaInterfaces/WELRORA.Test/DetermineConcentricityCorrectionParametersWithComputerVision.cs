using WELRORA.SigmaInterfaces;

namespace WELRORA.Test
{
    /// <summary>
    /// Concentricity correction determined with computer vision: the camera finds the tool tip at several rotations (needs the HALCON licence).
    /// </summary>
    public class DetermineConcentricityCorrectionParametersWithComputerVision : IDetermineConcentricityCorrectionParameters
    {
        public string Name
        {
            get { return "Computer vision"; }
        }
    }
}
