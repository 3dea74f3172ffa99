using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A component that shows an overview of itself on the information screen.
    /// </summary>
    public interface ISupportsGetOverView
    {
        UIElement GetOverView(Window owner);
    }
}
