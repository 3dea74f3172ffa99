// Stand-in for the maker's WELRORA.XceedDatagridExtensions helpers over Xceed's DataGrid.
using System;
using Xceed.Wpf.DataGrid;

namespace WELRORA.XceedDatagridExtensions
{
    /// <summary>
    /// Helpers for DataGridControl views.
    /// </summary>
    public static class UtilsXceed
    {
        /// <summary>
        /// A computed field <paramref name="name"/> of type <paramref name="dataType"/> whose value
        /// <paramref name="queryValue"/> gives for each item.
        /// </summary>
        public static DataGridItemPropertyBase GetColumnProperty(Type dataType, string name,
            EventHandler<DataGridItemPropertyQueryValueEventArgs> queryValue)
        {
            var property = new DataGridUnboundItemProperty { Name = name, DataType = dataType };
            property.QueryValue += queryValue;
            return property;
        }
    }
}
