using AutomationModel.Entries;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The outcome of image detection for one test-image-processing step in one cell: the offset
    /// of the found object to the taught test point, its angle and whether the test may run.
    /// </summary>
    public class TestImageProcessingPosition
    {
        /// <summary>
        /// The step this position belongs to.
        /// </summary>
        public TestImageProcessingEntry TestWithImageProcessing { get; set; }

        /// <summary>
        /// Offset in X of the found object to the taught test point, in meters.
        /// </summary>
        public double DistX { get; set; }

        /// <summary>
        /// Offset in Y of the found object to the taught test point, in meters.
        /// </summary>
        public double DistY { get; set; }

        public double HookAngle { get; set; }

        /// <summary>
        /// False until detection or manual correction placed the object.
        /// </summary>
        public bool PerformTest { get; set; }

        public string Designation { get; set; }

        /// <summary>
        /// The found position at the tool; null when not found.
        /// </summary>
        public Position FoundPosition { get; set; }

        public string ImageProcessingMessage { get; set; }
    }
}
