namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A result code a measurement is graded with, as the grading sees it.
    /// </summary>
    public interface ISPCResultcode
    {
        int GroupNr { get; }

        /// <summary>
        /// The number that identifies the code across groups (stored in the measurement).
        /// </summary>
        long Index { get; }

        string CodeName { get; }

        /// <summary>
        /// The grading also asks a percentage.
        /// </summary>
        bool UsePercentage { get; }

        /// <summary>
        /// The percentage comes from the image processing in <see cref="AutoGradeScript"/>.
        /// </summary>
        bool UseAutoGrade { get; }

        byte[] AutoGradeScript { get; }

        /// <summary>
        /// The stage position (a StagePosition value) the auto-grading picture is taken at.
        /// </summary>
        int? StagePosition { get; }

        /// <summary>
        /// The camera settings of the auto-grading picture.
        /// </summary>
        byte[] ExposureParameters { get; }
    }
}
