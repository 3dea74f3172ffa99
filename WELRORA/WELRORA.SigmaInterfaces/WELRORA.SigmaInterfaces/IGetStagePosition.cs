namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Tells at which stage position (tool or a camera) the stage is.
    /// </summary>
    public interface IGetStagePosition
    {
        StagePosition CurrentStagePosition { get; }
    }
}
