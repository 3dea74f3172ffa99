using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Shows and edits the vector in its DataContext (a BaseXYZPVector): x, y and z in the user's
    /// length unit, p in degrees.
    /// </summary>
    public class UserControlBaseXYZPVector : UserControl
    {
        public UserControlBaseXYZPVector()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 80 });
            var length = new LengthToUserUnitConverter();
            AddRow(grid, 0, "X " + UnitLengthPreset.UnitInBrackets, "x", length);
            AddRow(grid, 1, "Y " + UnitLengthPreset.UnitInBrackets, "y", length);
            AddRow(grid, 2, "Z " + UnitLengthPreset.UnitInBrackets, "z", length);
            AddRow(grid, 3, "P " + UnitAnglePreset.UnitInBrackets, "p", null);
            Content = grid;
        }

        /// <summary>
        /// Adds a labelled text box bound to path (through converter) as the given row.
        /// </summary>
        internal static void AddRow(Grid grid, int row, string label, string path, IValueConverter converter)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new Label { Content = label };
            var box = new TextBox { Margin = new Thickness(2) };
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            Grid.SetRow(text, row);
            Grid.SetRow(box, row);
            Grid.SetColumn(box, 1);
            grid.Children.Add(text);
            grid.Children.Add(box);
        }
    }
}
