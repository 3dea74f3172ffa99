using System.Collections.Generic;
using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Gives the measurements of the sample that is currently open (e.g. on the test screen).
    /// </summary>
    public interface IMeasurementsCurrentSampleProvider
    {
        /// <summary>
        /// The start positions of the measurements of the current sample; throws when no sample is selected.
        /// </summary>
        IList<Position> GetStartMeasurementPositionsCurrentSample();
    }
}
