// Stand-in for Xceed's DataGridCollectionViewSource and its item properties (not served by any registry here):
// WPF's CollectionViewSource plus fields whose values are computed when the grid asks for them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    /// <summary>
    /// How the auto-filter values of several item properties are combined.
    /// </summary>
    public enum AutoFilterMode
    {
        None,
        And,
        Or
    }

    /// <summary>
    /// The view source a DataGridControl shows: sorting, grouping and filtering as WPF's CollectionViewSource,
    /// plus the item properties that add computed fields.
    /// </summary>
    public class DataGridCollectionViewSource : CollectionViewSource
    {
        private static readonly List<WeakReference<DataGridCollectionViewSource>> Instances = new List<WeakReference<DataGridCollectionViewSource>>();

        public DataGridCollectionViewSource()
        {
            lock (Instances)
            {
                Instances.RemoveAll(reference => !reference.TryGetTarget(out _));
                Instances.Add(new WeakReference<DataGridCollectionViewSource>(this));
            }
        }

        /// <summary>
        /// How column auto-filters combine; this grid offers no auto-filter, so its items pass the Filter handlers only.
        /// </summary>
        public AutoFilterMode AutoFilterMode { get; set; } = AutoFilterMode.None;

        /// <summary>
        /// Fields added to every item; a column whose FieldName matches one shows its value.
        /// </summary>
        public ObservableCollection<DataGridItemPropertyBase> ItemProperties { get; } = new ObservableCollection<DataGridItemPropertyBase>();

        /// <summary>
        /// The item property called <paramref name="name"/> of the view source whose View is <paramref name="view"/>,
        /// or null.
        /// </summary>
        internal static DataGridItemPropertyBase FindItemProperty(object view, string name)
        {
            if (view == null || name == null)
            {
                return null;
            }

            lock (Instances)
            {
                foreach (var reference in Instances)
                {
                    if (reference.TryGetTarget(out var source) && ReferenceEquals(source.View, view))
                    {
                        return source.ItemProperties.FirstOrDefault(property => property.Name == name);
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Groups the items by the value of one property.
    /// </summary>
    public class DataGridGroupDescription : PropertyGroupDescription
    {
        public DataGridGroupDescription()
        {
        }

        public DataGridGroupDescription(string propertyName)
            : base(propertyName)
        {
        }
    }

    /// <summary>
    /// A field of the grid's items.
    /// </summary>
    public abstract class DataGridItemPropertyBase
    {
        public string Name { get; set; }

        public Type DataType { get; set; }

        /// <summary>
        /// The field's value for <paramref name="item"/>.
        /// </summary>
        public abstract object GetValue(object item);
    }

    /// <summary>
    /// A field that the items do not have: its value is asked from the QueryValue handlers.
    /// </summary>
    public class DataGridUnboundItemProperty : DataGridItemPropertyBase
    {
        public event EventHandler<DataGridItemPropertyQueryValueEventArgs> QueryValue;

        public override object GetValue(object item)
        {
            var args = new DataGridItemPropertyQueryValueEventArgs(item);
            QueryValue?.Invoke(this, args);
            return args.Value;
        }
    }

    /// <summary>
    /// Asks the value of an unbound field for one item.
    /// </summary>
    public class DataGridItemPropertyQueryValueEventArgs : EventArgs
    {
        public DataGridItemPropertyQueryValueEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public object Value { get; set; }
    }
}
