using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method whose parameters can be overridden for one test position. The override is an
    /// opaque byte block the method writes and reads.
    /// </summary>
    public interface IMethodParametersForOneMeasurement
    {
        UIElement GetUIMethodParametersForOneMeasurement(ITester tester);

        byte[] GetMethodParametersForOneMeasurement();

        void SetMethodParametersForOneMeasurement(byte[] parameters);

        /// <summary>
        /// Puts back the method's own parameters after an override.
        /// </summary>
        void Restore();

        bool ShouldTestBePerformedFromMethodParametersForOneMeasurement(byte[] parameters);
    }
}
