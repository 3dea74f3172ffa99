namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Marks a method whose measurements are evaluated with the run's evaluator after execution.
    /// </summary>
    public interface IMethodWithCustomMeasurementParameters : IMethod
    {
    }
}
