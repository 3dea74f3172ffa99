namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device driven by an analog output of the tester.
    /// </summary>
    public interface IAnalogOutputConsumer
    {
    }
}
