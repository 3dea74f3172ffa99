using WELRORA.SigmaInterfaces;

namespace WELRORA.Test
{
    /// <summary>
    /// Concentricity correction determined with imprint: the tool makes imprints at opposite rotations and the operator marks them.
    /// </summary>
    public class DetermineConcentricityCorrectionParametersWithImprint : IDetermineConcentricityCorrectionParameters
    {
        public string Name
        {
            get { return "Imprint"; }
        }
    }
}
