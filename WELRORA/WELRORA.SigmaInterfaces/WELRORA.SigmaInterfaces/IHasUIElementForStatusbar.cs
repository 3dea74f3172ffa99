using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A component that shows its state in the status bar of the main and modal windows.
    /// </summary>
    public interface IHasUIElementForStatusbar
    {
        UIElement UIElementForStatusbar { get; }
    }
}
