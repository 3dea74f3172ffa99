using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Shows and edits the speeds in its DataContext (a Velocity): x, y and z in the user's length
    /// unit per second, p in degrees per second.
    /// </summary>
    public class UserControlVelocityXYZPUserUnits : UserControl
    {
        public UserControlVelocityXYZPUserUnits()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 80 });
            var length = new LengthToUserUnitConverter();
            AddRow(grid, 0, "X [" + UnitLengthPreset.Unit + "/s]", "x", length);
            AddRow(grid, 1, "Y [" + UnitLengthPreset.Unit + "/s]", "y", length);
            AddRow(grid, 2, "Z [" + UnitLengthPreset.Unit + "/s]", "z", length);
            AddRow(grid, 3, "P [" + UnitAnglePreset.Unit + "/s]", "p", null);
            Content = grid;
        }

        private static void AddRow(Grid grid, int row, string label, string path, IValueConverter converter)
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
