using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// An observable collection that may be changed from any thread: its change events are raised
    /// on the synchronization context (UI thread) it was made on, if any.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        /// <summary>
        /// Adds the items (after removing all items first when clear is set) with one change event.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool clear = false)
        {
            List<T> added = items.ToList();
            CheckReentrancy();
            if (clear)
            {
                Items.Clear();
            }
            foreach (T item in added)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            RaiseOnContext(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            RaiseOnContext(() => base.OnPropertyChanged(e));
        }

        private void RaiseOnContext(System.Action raise)
        {
            if (_context == null || SynchronizationContext.Current == _context)
            {
                raise();
            }
            else
            {
                _context.Send(state => raise(), null);
            }
        }
    }
}
