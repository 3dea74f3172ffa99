/*
 * Multi-binding converter that gives an entry's height as the y distance from its start vector to
 * its end vector, with values[4] as the fallback when no end vector is bound. The right-side flag
 * and scale bounds must still have the expected types, otherwise the result is 0.0.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WELRORA.CondorSigma;

namespace AutomationModel.Converters
{
    public class IndexedAutomationEntryHeightConverter : IMultiValueConverter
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
                            size.x = isright ? vect2.x : scale_bounds - vect.x;
                            size.y = vect2.y;

                            // The y components are never mirrored, so this is the signed value end
                            // y minus start y; for example 160 minus 40 gives 120.
                            return size.y - start.y;
                        }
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
