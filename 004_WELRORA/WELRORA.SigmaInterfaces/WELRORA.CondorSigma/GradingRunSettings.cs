using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// How an automatic grading run over a sample goes: the camera stage position it looks from,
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
    }
}
