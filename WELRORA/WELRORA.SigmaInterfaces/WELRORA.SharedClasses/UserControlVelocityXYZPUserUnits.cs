using System.Windows;
using System.Windows.Controls;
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
            UserControlBaseXYZPVector.AddRow(grid, 0, "X [" + UnitLengthPreset.Unit + "/s]", "x", length);
            UserControlBaseXYZPVector.AddRow(grid, 1, "Y [" + UnitLengthPreset.Unit + "/s]", "y", length);
            UserControlBaseXYZPVector.AddRow(grid, 2, "Z [" + UnitLengthPreset.Unit + "/s]", "z", length);
            UserControlBaseXYZPVector.AddRow(grid, 3, "P [" + UnitAnglePreset.Unit + "/s]", "p", null);
            Content = grid;
        }
    }
}
