namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A method that replaces a worn tool by itself.
    /// </summary>
    public interface IMethodWithAutoReplace : IMethod
    {
        void PerformAutoReplace(ITester tester);
    }
}
