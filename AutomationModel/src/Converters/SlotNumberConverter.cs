using System;
using System.Globalization;
using System.Windows.Data;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Turns a row of the magazine view into a magazine slot number. Expects the row and the
    /// number of leadframes in the magazine; the top row is the highest slot, so with 12
    /// leadframes row 2 is slot 10 (the inversion SetLeadframeEntry.SetCurrentActiveCell uses).
    /// </summary>
    public class SlotNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2 && values[0] is int row && values[1] is int nrOfLeadframes)
            {
                return nrOfLeadframes - row;
            }
            return Binding.DoNothing;
        }

        /// <summary>
        /// One way only: a slot number alone does not give back the number of leadframes.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("SlotNumberConverter converts one way only.");
        }
    }
}
