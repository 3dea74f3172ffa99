namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A pull test method; it hooks with its auto hook parameters.
    /// </summary>
    public interface IMethodPull : IMethod
    {
        AutoHookParameters AutoHookParameters { get; }
    }
}
