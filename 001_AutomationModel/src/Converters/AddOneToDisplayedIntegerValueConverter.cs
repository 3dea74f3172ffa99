using System;
using System.Globalization;
using System.Windows.Data;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Shows a 0-based index as the 1-based number users see (3 is shown as 4), and turns an
    /// entered number back into the index. Values that are not whole numbers pass unchanged.
    /// </summary>
    public class AddOneToDisplayedIntegerValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index ? index + 1 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int number)
            {
                return number - 1;
            }
            return int.TryParse(value?.ToString(), NumberStyles.Integer, culture ?? CultureInfo.InvariantCulture, out int parsed) ? parsed - 1 : value;
        }
    }
}
