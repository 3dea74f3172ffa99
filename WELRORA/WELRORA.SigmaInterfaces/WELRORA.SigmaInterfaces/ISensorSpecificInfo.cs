using WELRORA.CondorSigma;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The tool wear counter kept for one sensor: tests done with the current tool, tests allowed,
    /// and the margin below the allowed number at which a warning is given.
    /// </summary>
    public interface ISensorSpecificInfo
    {
        bool EnableWarningAfterNrOfTests { get; }

        int NrOfTests { get; set; }

        int AllowedNrOfTests { get; }

        int WarningMargin { get; }

        /// <summary>
        /// Where the sensor's touchdown test is made.
        /// </summary>
        BaseXYZVector TouchdownTestPosition { get; }
    }
}
