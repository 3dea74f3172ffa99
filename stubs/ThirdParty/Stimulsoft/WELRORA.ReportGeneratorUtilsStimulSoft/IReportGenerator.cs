// Stand-in for the maker's report generator contract over Stimulsoft Reports.
namespace WELRORA.ReportGeneratorUtilsStimulSoft
{
    /// <summary>
    /// Makes documents from images and data.
    /// </summary>
    public interface IReportGenerator
    {
        /// <summary>
        /// Writes a PDF of one page with <paramref name="title"/> above the image in <paramref name="imageFile"/>.
        /// </summary>
        void ExportImageAsPdf(string title, string imageFile, string pdfFile);
    }
}
