using System.Collections.Generic;
using System.Linq;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The example data a new database is populated with.
    /// </summary>
    public static class ExampleData
    {
        /// <summary>
        /// A new method with the example settings of each method type; none for no types.
        /// </summary>
        public static List<IMethod> GenerateSampleMethods(IEnumerable<IMethod> methodTypes)
        {
            return (methodTypes ?? Enumerable.Empty<IMethod>())
                .Select(methodType => methodType.GetSampleMethod())
                .Where(method => method != null)
                .ToList();
        }
    }
}
