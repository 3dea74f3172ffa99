using System.Xml;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A component that writes its configuration into the configuration report.
    /// </summary>
    public interface ISupportsReportConfiguration
    {
        void ReportConfiguration(XmlWriter writer);
    }
}
