using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// How an automatic grading run over a sample goes: the camera stage position it looks from,
    /// whether it moves to each test position (plus an offset) and focuses and photographs there,
    /// the safe Z height for its moves, and whether it closes the sample when it is done.
    /// </summary>
    [Serializable]
    public class GradingRunSettings
    {
        public GradingRunSettings()
        {
        }

        public GradingRunSettings(bool closeSampleWhenReady)
        {
            CloseSampleWhenReady = closeSampleWhenReady;
        }

        public StagePosition GradingRunStagePosition { get; set; }

        public bool CloseSampleWhenReady { get; set; }

        public double SafeZHeight { get; set; }

        /// <summary>
        /// True to move to each measurement's test position (plus GradingRunOffset); false to
        /// grade from the pictures only.
        /// </summary>
        public bool MoveToTestPositionWithOffset { get; set; }

        /// <summary>
        /// Added to the test position when moving there, e.g. to look beside the tested spot.
        /// </summary>
        public Position GradingRunOffset { get; set; } = new Position();

        /// <summary>
        /// True to focus the camera after each move.
        /// </summary>
        public bool AutoFocus { get; set; }

        /// <summary>
        /// True to take a picture of each measurement without asking.
        /// </summary>
        public bool MakePictureAutomatically { get; set; }
    }
}
