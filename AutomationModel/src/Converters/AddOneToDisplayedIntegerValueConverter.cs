using System;
using System.Globalization;
using System.Windows.Data;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Shows a 0-based index as the 1-based number users see (3 is shown as 4). Values that are not
    /// whole numbers pass unchanged.
    /// </summary>
    public class AddOneToDisplayedIntegerValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index ? index + 1 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
