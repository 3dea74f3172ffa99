namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A loop height method; it hooks with its auto hook parameters.
    /// </summary>
    public interface IMethodLoopheight : IMethod
    {
        AutoHookParameters AutoHookParameters { get; }
    }
}
