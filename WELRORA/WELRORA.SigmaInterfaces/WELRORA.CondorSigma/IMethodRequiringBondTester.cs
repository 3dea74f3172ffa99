namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Marks a method that needs a bond tester sensor.
    /// </summary>
    public interface IMethodRequiringBondTester : IMethod
    {
    }
}
