// Stand-in for Xceed's WPF DataGrid (not served by any registry here): the grid is WPF's own DataGrid.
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
    }

    /// <summary>
    /// A column showing the item property FieldName, headed by Title; CellContentTemplate, if set,
    /// shows the field's value.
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

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var presenter = new ContentPresenter { ContentTemplate = CellContentTemplate };
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(FieldName));
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}
