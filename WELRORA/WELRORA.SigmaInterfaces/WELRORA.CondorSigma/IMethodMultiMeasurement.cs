using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method whose one execution can give several measurements.
    /// </summary>
    public interface IMethodMultiMeasurement : IMethod
    {
        bool MultipleObjects { get; }

        List<IMeasurement> Exec(ITester tester, IMeasurementUnit measurementUnit);
    }
}
