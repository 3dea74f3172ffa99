// Stand-in for the maker's contract (report generator utilities over Stimulsoft Reports) of a device that prints calibration reports.
namespace WELRORA.ReportGeneratorUtilsStimulSoft
{
    /// <summary>
    /// A device (e.g. a camera) that makes its calibration reports with the given report generator.
    /// </summary>
    public interface IAcceptsCalibrationReportGenerator
    {
        void SetCalibrationReportGenerator(IReportGenerator reportGenerator);
    }
}
