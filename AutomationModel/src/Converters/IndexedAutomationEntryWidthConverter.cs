/*
 * Multi-binding converter that gives an entry's width from its start and end vectors after
 * left-side mirroring. It uses values[4] as the fallback width when no end vector is bound, and
 * returns 0.0 for a wrong count or wrong types.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WELRORA.CondorSigma;

namespace AutomationModel.Converters
{
    public class IndexedAutomationEntryWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 5)
            {
                BaseXYVector vect = values[0] as BaseXYVector;

                if (vect != null)
                {
                    if (values[2] is bool isright && values[3] is double scale_bounds && values[4] is double width)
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
                            size.y = vect.y;

                            // This difference is signed and has no Math.Abs. On the right side a
                            // start of 120 and an end of 300 give 180, while mirrored with bounds
                            // 500 the same points give 200 minus 380, which is -180.
                            return size.x - start.x;
                        }
                        return width;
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
