using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A screen that can teach and run the image processing that grades a measurement
    /// automatically (e.g. the grading window): the result code editor calls it.
    /// </summary>
    public interface ICanAutoGrade
    {
        /// <summary>
        /// The percentage found by the last automatic grading; null when it gave none.
        /// </summary>
        byte? Percentage { get; }

        /// <summary>
        /// Teaches (or edits) the grading program; also returns the stage position and camera
        /// exposure it was taught with, so a later grading can check and restore them.
        /// </summary>
        void CreateOrEditImageProcessForGrading(byte[] currentProgram, out byte[] editedProgram, out StagePosition stagePosition, out byte[] cameraParameters);

        /// <summary>
        /// Grades with the program; the result is left in <see cref="Percentage"/>.
        /// </summary>
        void GetAutoGradingPercentage(byte[] currentProgram, StagePosition? stagePosition, byte[] camerasettings);
    }
}
