using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Finds the tree view row a mouse event happened on.
    /// </summary>
    public static class TreeViewSelection
    {
        /// <summary>
        /// The data item of the tree view row under the mouse event; null when it was not on a row.
        /// </summary>
        public static object TreeViewSelectionFromMouseButtonEventArgs(MouseButtonEventArgs args)
        {
            DependencyObject element = args.OriginalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (element as TreeViewItem)?.DataContext;
        }
    }
}
