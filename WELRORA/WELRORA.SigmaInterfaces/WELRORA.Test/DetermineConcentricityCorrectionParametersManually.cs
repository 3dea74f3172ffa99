using WELRORA.SigmaInterfaces;

namespace WELRORA.Test
{
    /// <summary>
    /// Concentricity correction determined manually: the operator aligns the tool tip in the camera picture at two opposite rotations.
    /// </summary>
    public class DetermineConcentricityCorrectionParametersManually : IDetermineConcentricityCorrectionParameters
    {
        public string Name
        {
            get { return "Manual"; }
        }
    }
}
