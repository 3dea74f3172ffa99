using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Tells which stage position the tester has moved to.
    /// </summary>
    public class StagePositionChangedEventArgs : EventArgs
    {
        public StagePositionChangedEventArgs(StagePosition stagePosition)
        {
            StagePosition = stagePosition;
        }

        public StagePosition StagePosition { get; }
    }
}
