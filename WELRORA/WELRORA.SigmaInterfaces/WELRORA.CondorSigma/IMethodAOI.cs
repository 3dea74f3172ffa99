using System.Threading;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// An area-of-interest method: measures in a camera picture.
    /// </summary>
    public interface IMethodAOI : IMethod
    {
        /// <summary>
        /// True when one picture gives a measurement per object found.
        /// </summary>
        bool MultipleObjects { get; }

        void SetCancelationTokenAndEvaluator(CancellationToken cancellationToken, IEvaluator evaluator);

        /// <summary>
        /// Copies the result picture of the measurement into the picture folder.
        /// </summary>
        void CopyResultImage(string picturePath, int sampleNr, int sequenceNr);
    }
}
