using AutomationModel.Entries;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    /// <summary>
    /// Where a fiducial was found during a run and how positions taught relative to it must be
    /// rotated. Until the fiducial is found it is not OK and the rotation is the identity.
    /// </summary>
    public class FiducialPosition
    {
        public FiducialPosition()
        {
            RotationCorrection = new ReferenceVector();
            RotationCorrection.Calculate();
        }

        /// <summary>
        /// The found position of the (first base) fiducial.
        /// </summary>
        public Position StartPosition { get; set; }

        public ReferenceVector RotationCorrection { get; set; }

        public bool FiducialOk { get; set; }

        /// <summary>
        /// The entry that defines the fiducial.
        /// </summary>
        public SetFiducialEntry Parameters { get; set; }
    }
}
