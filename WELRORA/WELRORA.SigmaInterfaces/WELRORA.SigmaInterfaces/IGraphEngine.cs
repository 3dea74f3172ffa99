namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An engine that draws the graphs of measurements.
    /// </summary>
    public interface IGraphEngine
    {
    }
}
