using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The units a user wants forces and lengths shown in.
    /// </summary>
    public class UnitSettings
    {
        /// <summary>
        /// The force units the user can choose, with their value per newton.
        /// </summary>
        public static readonly Dictionary<string, double> ForceUnits = new Dictionary<string, double>
        {
            { "N", 1.0 },
            { "cN", 100.0 },
            { "mN", 1000.0 },
            { "gf", 1000.0 / 9.80665 },
            { "kgf", 1.0 / 9.80665 }
        };

        /// <summary>
        /// The length units the user can choose, with their value per metre.
        /// </summary>
        public static readonly Dictionary<string, double> LengthUnits = new Dictionary<string, double>
        {
            { "mm", 1.0e3 },
            { "µm", 1.0e6 },
            { "mil", 1.0e3 / 0.0254 }
        };

        public string ForceUnit { get; set; } = "N";

        public string LengthUnit { get; set; } = "µm";

        /// <summary>
        /// Makes these units the ones forces and lengths are shown in (the presets the formatters
        /// use); with setCulture also the culture the numbers are written in. The active sensor
        /// assembly does not change the units.
        /// </summary>
        public void ActivateUnitSettings(WELRORA.CondorSigma.ISensorAssembly activeSensorAssembly, System.Globalization.CultureInfo culture, bool setCulture)
        {
            if (ForceUnits.TryGetValue(ForceUnit ?? string.Empty, out double forceFactor))
            {
                WELRORA.UtilsManaged.UnitForcePreset.Unit = ForceUnit;
                WELRORA.UtilsManaged.UnitForcePreset.Factor = forceFactor;
            }
            if (LengthUnits.TryGetValue(LengthUnit ?? string.Empty, out double lengthFactor))
            {
                WELRORA.UtilsManaged.UnitLengthPreset.Unit = LengthUnit;
                WELRORA.UtilsManaged.UnitLengthPreset.Factor = lengthFactor;
            }
            if (setCulture && culture != null)
            {
                WELRORA.UtilsManaged.UnitForcePreset.Culture = culture;
                WELRORA.UtilsManaged.UnitLengthPreset.Culture = culture;
            }
        }

        /// <summary>
        /// A panel showing the units; when editable the user chooses them in combo boxes.
        /// </summary>
        public UIElement GetUnitSettingsUI(bool editable)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, 0, "Force", ForceUnits.Keys, ForceUnit, unit => ForceUnit = unit, editable);
            AddRow(grid, 1, "Length", LengthUnits.Keys, LengthUnit, unit => LengthUnit = unit, editable);
            return grid;
        }

        private static void AddRow(Grid grid, int row, string label, IEnumerable<string> units, string selected, System.Action<string> store, bool editable)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new Label { Content = label };
            var combo = new ComboBox { ItemsSource = units, SelectedItem = selected, IsEnabled = editable, Margin = new Thickness(2) };
            combo.SelectionChanged += (s, e) =>
            {
                if (combo.SelectedItem is string unit)
                {
                    store(unit);
                }
            };
            Grid.SetRow(text, row);
            Grid.SetRow(combo, row);
            Grid.SetColumn(combo, 1);
            grid.Children.Add(text);
            grid.Children.Add(combo);
        }
    }
}
