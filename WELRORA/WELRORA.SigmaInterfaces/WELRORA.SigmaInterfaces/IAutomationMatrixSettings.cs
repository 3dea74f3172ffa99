namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The size of a matrix of an automation, e.g. for a host that maps strips onto it.
    /// </summary>
    public interface IAutomationMatrixSettings
    {
        int NrRows { get; }

        int NrColumns { get; }
    }
}
