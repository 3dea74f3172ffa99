namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The busy flag of a machine that moves cameras or the stage.
    /// </summary>
    public interface ICameraControlBasic
    {
        bool MachineBusy { get; set; }
    }
}
