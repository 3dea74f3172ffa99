using System.Collections.ObjectModel;
using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// An observable collection that is changed on the UI thread (waiting for it), so it may be
    /// changed from any thread while bound to the screen. Without a WPF application the changes are
    /// made directly.
    /// </summary>
    public class DispatchedObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            WpfControlExtensions.Invoke(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            WpfControlExtensions.Invoke(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            WpfControlExtensions.Invoke(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            WpfControlExtensions.Invoke(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            WpfControlExtensions.Invoke(() => base.ClearItems());
        }
    }
}
