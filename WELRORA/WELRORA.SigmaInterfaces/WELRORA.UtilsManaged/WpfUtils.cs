using System.Windows;
using System.Windows.Media;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Helpers on the WPF visual tree.
    /// </summary>
    public static class WpfUtils
    {
        /// <summary>
        /// The nearest element of type T that holds the element (the element itself included);
        /// null when there is none.
        /// </summary>
        public static T GetVisualParent<T>(object element) where T : DependencyObject
        {
            var current = element as DependencyObject;
            while (current != null && !(current is T))
            {
                current = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return current as T;
        }

        /// <summary>
        /// The element of type T under the point (relative to the reference element); null when
        /// there is none.
        /// </summary>
        public static T GetObjectAtPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            return GetVisualParent<T>(reference.InputHitTest(point));
        }
    }
}
