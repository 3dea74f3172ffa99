namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Tells whether the machine is running an automation.
    /// </summary>
    public interface IGeneralControlApi
    {
        bool RunningAutomation { get; set; }
    }
}
