using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device composed by MEF that the main window initializes, reports and backs up.
    /// </summary>
    public interface IPeripheral : ISupportsReportConfiguration, ISupportsGetOverView
    {
        string Name { get; }

        void Initialize(CancellationToken cancellationToken);
    }
}
