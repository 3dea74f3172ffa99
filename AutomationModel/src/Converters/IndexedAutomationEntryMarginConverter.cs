/*
 * Multi-binding converter that turns an entry's position vector, a right-side flag and scale
 * bounds into a Thickness whose left and top values place the entry.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using System.Globalization;

namespace AutomationModel.Converters
{
    public class IndexedAutomationEntryMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 3)
            {
                BaseXYVector vect = values[0] as BaseXYVector;

                if (vect != null)
                {
                    if (values[1] is bool isright && values[2] is double scale_bounds)
                    {
                        // On the left side x is mirrored against scale_bounds, so x 120 with
                        // bounds 500 gives a left margin of 380; y is used as it is.
                        BaseXYVector start = new BaseXYVector()
                        {
                            x = isright ? vect.x : scale_bounds - vect.x,
                            y = vect.y
                        };
                        return new Thickness(start.x, start.y, 0, 0);
                    }
                }
            }

            // Any other count or type of bound values gives a zero margin.
            return new Thickness(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
