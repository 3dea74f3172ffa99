namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// An inline machine that feeds substrates to the tester.
    /// </summary>
    public interface ISimpleInlineMachine
    {
    }
}
