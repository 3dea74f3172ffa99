// Stand-in for Xceed's WPF DataGrid (not served by any registry here): the grid is WPF's own DataGrid.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]

namespace Xceed.Wpf.DataGrid
{
    /// <summary>
    /// The data grid: WPF's DataGrid under the names the program's XAML uses.
    /// </summary>
    public class DataGridControl : System.Windows.Controls.DataGrid
    {
        static DataGridControl()
        {
            // Drawn with WPF's own DataGrid template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridControl), new FrameworkPropertyMetadata(typeof(System.Windows.Controls.DataGrid)));
        }

        public DataGridControl()
        {
            // As in Xceed's grid, every group of a grouped view gets a header showing its value.
            GroupStyle.Add(new GroupStyle { HeaderTemplateSelector = new GroupHeaderTemplateSelector(this) });
        }

        public bool AutoCreateColumns
        {
            get { return AutoGenerateColumns; }
            set { AutoGenerateColumns = value; }
        }

        public bool ReadOnly
        {
            get { return IsReadOnly; }
            set { IsReadOnly = value; }
        }

        /// <summary>
        /// Scrolls to <paramref name="item"/>; false if the grid does not show it.
        /// </summary>
        public bool BringItemIntoView(object item)
        {
            if (!Items.Contains(item))
            {
                return false;
            }
            ScrollIntoView(item);
            return true;
        }

        /// <summary>
        /// As in Xceed's grid, a selection change is reported with DataGridSelectionChangedEventArgs.
        /// </summary>
        public new event DataGridSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new DataGridSelectionChangedEventArgs());
        }

        /// <summary>
        /// Each item's row is a <see cref="Row"/>.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Row();
        }
    }

    public delegate void DataGridSelectionChangedEventHandler(object sender, DataGridSelectionChangedEventArgs e);

    /// <summary>
    /// The arguments of a selection change of the grid.
    /// </summary>
    public class DataGridSelectionChangedEventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// A group's header: the title of the column that shows the grouped field, then the group's value in that
    /// column's GroupValueTemplate.
    /// </summary>
    internal class GroupHeaderTemplateSelector : DataTemplateSelector
    {
        private readonly DataGridControl grid;

        public GroupHeaderTemplateSelector(DataGridControl grid)
        {
            this.grid = grid;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var view = grid.ItemsSource as ICollectionView;
            var descriptions = view != null ? view.GroupDescriptions : grid.Items.GroupDescriptions;
            int level = LevelOf(item as CollectionViewGroup, grid.Items.Groups, 0);
            var description = level >= 0 && level < descriptions.Count ? descriptions[level] as PropertyGroupDescription : null;
            var column = grid.Columns.OfType<Column>().FirstOrDefault(c => description != null && c.FieldName == description.PropertyName);

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(TextBlock.TextProperty, (column?.Title ?? description?.PropertyName) + ": ");
            panel.AppendChild(title);
            var value = new FrameworkElementFactory(typeof(ContentPresenter));
            value.SetBinding(ContentPresenter.ContentProperty, new Binding("Name"));
            value.SetValue(ContentPresenter.ContentTemplateProperty, column?.GroupValueTemplate);
            panel.AppendChild(value);
            return new DataTemplate { VisualTree = panel };
        }

        /// <summary>
        /// How deep <paramref name="group"/> lies among <paramref name="groups"/> (0: top level), -1 if not there.
        /// </summary>
        private static int LevelOf(CollectionViewGroup group, IEnumerable<object> groups, int level)
        {
            if (group == null || groups == null)
            {
                return -1;
            }
            foreach (var candidate in groups.OfType<CollectionViewGroup>())
            {
                if (candidate == group)
                {
                    return level;
                }
                int found = candidate.IsBottomLevel ? -1 : LevelOf(group, candidate.Items, level + 1);
                if (found >= 0)
                {
                    return found;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// A row of a DataGridControl; its DataContext is the item it shows.
    /// </summary>
    public class Row : DataGridRow
    {
        static Row()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Row), new FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
    }

    /// <summary>
    /// A column showing the item property FieldName (or the view source's item property of that name),
    /// headed by Title; CellContentTemplate, if set, shows the field's value.
    /// </summary>
    public class Column : DataGridColumn
    {
        public string FieldName { get; set; }

        public object Title
        {
            get { return Header; }
            set { Header = value; }
        }

        public DataTemplate CellContentTemplate { get; set; }

        /// <summary>
        /// Shows the field's value in the header of a group by this field.
        /// </summary>
        public DataTemplate GroupValueTemplate { get; set; }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter { ContentTemplate = CellContentTemplate };
            // A field that the view's source computes (an unbound item property) is asked for its value;
            // any other field is bound to the item's property.
            var itemProperty = DataGridCollectionViewSource.FindItemProperty(DataGridOwner?.ItemsSource, FieldName);
            if (itemProperty != null)
            {
                presenter.Content = itemProperty.GetValue(dataItem);
            }
            else
            {
                presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(FieldName));
            }
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
