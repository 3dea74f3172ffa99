using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The fail limits of a method per result type. A value fails when, multiplied by the
    /// correlation factor, it lies below its lower or above its upper limit.
    /// </summary>
    public class SPCWarnings
    {
        public Dictionary<TestResultType, double> LowerLimits { get; } = new Dictionary<TestResultType, double>();

        public Dictionary<TestResultType, double> UpperLimits { get; } = new Dictionary<TestResultType, double>();

        /// <summary>
        /// True when any single-number result is outside its limits; results without limits pass.
        /// </summary>
        public bool CheckIfValuesAreFail(IEnumerable<ITestResult> testResults, double correlationFactor)
        {
            if (testResults == null)
            {
                return false;
            }
            foreach (var result in testResults)
            {
                if (result is TestResultSingleDouble single)
                {
                    double value = single.Value * correlationFactor;
                    if ((LowerLimits.TryGetValue(single.TestResultType, out double lower) && value < lower)
                        || (UpperLimits.TryGetValue(single.TestResultType, out double upper) && value > upper))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
