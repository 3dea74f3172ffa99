namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A camera and the stage position it looks from.
    /// </summary>
    public class StageCameraPair
    {
        public StageCameraPair(StagePosition stagePosition, ICameraApi camera)
        {
            StagePosition = stagePosition;
            Camera = camera;
        }

        public StagePosition StagePosition { get; }

        public ICameraApi Camera { get; }
    }
}
