using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// How a rotating tool is cleaned: it is pressed with CleanForce (newton) into the cleaning
    /// material, never above MaxForce, and the force reached may deviate MaxDifference from it.
    /// </summary>
    public class CleanToolProcedureParameters : IEquatable<CleanToolProcedureParameters>
    {
        public double MaxForce { get; set; }

        public double CleanForce { get; set; }

        public double MaxDifference { get; set; }

        /// <summary>
        /// The parameters with the sensor's defaults.
        /// </summary>
        public static CleanToolProcedureParameters GetDefault(double maxForce, double cleanForce, double maxDifference)
        {
            return new CleanToolProcedureParameters { MaxForce = maxForce, CleanForce = cleanForce, MaxDifference = maxDifference };
        }

        /// <summary>
        /// An editor for the clean force and the allowed deviation; the sensor's limit, its default
        /// clean force and the wait time are shown for reference.
        /// </summary>
        public UIElement GetUserControl(double maxForce, double defaultCleanForce, double wait)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            AddRow(grid, "Clean force [N]", new TextBox { DataContext = this }, nameof(CleanForce));
            AddRow(grid, "Max. difference [N]", new TextBox { DataContext = this }, nameof(MaxDifference));
            AddRow(grid, "Max. force [N]", new TextBlock { Text = maxForce.ToString(CultureInfo.CurrentCulture) }, null);
            AddRow(grid, "Default clean force [N]", new TextBlock { Text = defaultCleanForce.ToString(CultureInfo.CurrentCulture) }, null);
            AddRow(grid, "Wait [s]", new TextBlock { Text = wait.ToString(CultureInfo.CurrentCulture) }, null);
            return grid;
        }

        /// <summary>
        /// Reads the parameters from the element the reader is on (children MaxForce, CleanForce,
        /// MaxDifference) and leaves the reader on its end tag, as SensorSpecificPosition.ReadXml does.
        /// </summary>
        public static CleanToolProcedureParameters FromXml(XmlReader reader)
        {
            var result = new CleanToolProcedureParameters();
            var elementName = reader.Name;
            if (reader.IsEmptyElement)
            {
                return result;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.Name)
                    {
                        case nameof(MaxForce):
                            result.MaxForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        case nameof(CleanForce):
                            result.CleanForce = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                        case nameof(MaxDifference):
                            result.MaxDifference = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the children of the parameters' element; the caller writes the element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(nameof(MaxForce), MaxForce.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(CleanForce), CleanForce.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString(nameof(MaxDifference), MaxDifference.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(CleanToolProcedureParameters other)
        {
            return other != null && MaxForce == other.MaxForce && CleanForce == other.CleanForce && MaxDifference == other.MaxDifference;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CleanToolProcedureParameters);
        }

        public override int GetHashCode()
        {
            return ((MaxForce.GetHashCode() * 397) ^ CleanForce.GetHashCode()) * 397 ^ MaxDifference.GetHashCode();
        }

        private static void AddRow(Grid grid, string label, FrameworkElement value, string boundProperty)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = label, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(text, row);
            grid.Children.Add(text);
            value.Margin = new Thickness(2);
            if (boundProperty != null)
            {
                value.SetBinding(TextBox.TextProperty, new Binding(boundProperty) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            }
            Grid.SetRow(value, row);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);
        }
    }
}
