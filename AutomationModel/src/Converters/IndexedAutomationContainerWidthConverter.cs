/*
 * Multi-binding converter that gives a container's width as the x distance between its start and
 * end vectors after left-side mirroring. When no end vector is bound it uses values[4] as a
 * fallback width.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WELRORA.CondorSigma;

namespace AutomationModel.Converters
{
    public class IndexedAutomationContainerWidthConverter : IMultiValueConverter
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

                            // Mirrored left-side containers have their start right of their end, so the
                            // span is taken either way round.
                            return Math.Abs(size.x - start.x);
                        }
                        // Reached when values[1] is not a vector; a wrong count or wrong types for
                        // the other values return 0.0 instead.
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
