/*
 * Turns a bound value into a fill colour. A true bool gives Blue, and anything else gives Black,
 * including false, null or a value of another type. Conversion back to the source is not
 * supported.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Konwertuje wartoœæ logiczn¹ na kolor wype³nienia
    /// </summary>
    public class BooleanToFillColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if ((value is bool) && ((bool)value))
                return Colors.Blue;
            else
                return Colors.Black;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing makes WPF leave the source value as it is, so changes on the
            // target side are never written back.
            return Binding.DoNothing;
        }
    }
}
