/*
 * WPF multi-binding converter that gives the height of a container drawn between two points. The
 * values are a start vector, an end vector, a right-side flag, scale bounds and a fallback height,
 * and only the y components decide the result.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WELRORA.CondorSigma;

namespace AutomationModel.Converters
{
    public class IndexedAutomationContainerHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 5)
            {
                BaseXYVector vect = values[0] as BaseXYVector;

                if (vect != null)
                {
                    if (values[2] is bool isright && values[3] is double scale_bounds && values[4] is double height)
                    {
                        BaseXYVector start = new BaseXYVector()
                        {
                            x = isright ? vect.x : scale_bounds - vect.x,
                            y = vect.y
                        };
                        if (values[1] is BaseXYVector vect2)
                        {
                            BaseXYVector size = new BaseXYVector();
                            size.x = isright ? vect2.x : scale_bounds - vect2.x;
                            size.y = vect2.y;

                            // This is the signed difference of end y minus start y: a start y of
                            // 40 and an end y of 160 give 120, and an end above the start gives a
                            // negative height.
                            return size.y - start.y;
                        }
                        // Without an end vector the bound fallback height is passed through; a
                        // wrong count or wrong types for the other values fall through to 0.0.
                        return height;
                    }
                }
            }

            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
