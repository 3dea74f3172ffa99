namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device outside the tester that triggers a test.
    /// </summary>
    public interface IExternalInputTrigger
    {
    }
}
