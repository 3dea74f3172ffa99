using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A length (or a speed per second) stored in metres, shown in the user's length unit
    /// (<see cref="UnitLengthPreset"/>) and read back; text that is no number leaves the value as it was.
    /// </summary>
    public class LengthToUserUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double metres ? (metres * UnitLengthPreset.Factor).ToString("F" + UnitLengthPreset.Decimals, culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.TryParse(value as string, NumberStyles.Float, culture, out double shown) ? shown / UnitLengthPreset.Factor : DependencyProperty.UnsetValue;
        }
    }
}
