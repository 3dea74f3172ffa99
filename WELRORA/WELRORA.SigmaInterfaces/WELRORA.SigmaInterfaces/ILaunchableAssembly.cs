using System.Threading;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A part of the program that the main program loads: its name, its settings control and its
    /// start-up preparation.
    /// </summary>
    public interface ILaunchableAssembly
    {
        UIElement UserControl { get; }

        string Name { get; }

        void Initialize(CancellationToken cancellationToken);
    }
}
