namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Evaluates measurement values, e.g. the objects found by an image method.
    /// </summary>
    public interface IEvaluator
    {
    }
}
