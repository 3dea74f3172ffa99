/*
 * Multi-binding converter that places a container's top-left corner as a Thickness margin. It uses
 * a start vector, an optional end vector, a right-side flag and scale bounds. On the left side
 * each x is mirrored to scale_bounds minus x, which flips the layout horizontally.
 */
using System;
using System.Windows;
using System.Windows.Data;
using WELRORA.CondorSigma;
using System.Globalization;

namespace AutomationModel.Converters
{
    public class IndexedAutomationContainerMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 4)
            {
                // A null start vector gives a zero margin, and a non-null value of another type
                // also ends at zero below.
                if (values[0] == null)
                {
                    return new Thickness(0);
                }
                BaseXYVector vect1 = values[0] as BaseXYVector;

                if (vect1 != null)
                {
                    if (values[2] is bool isright && values[3] is double scale_bounds)
                    {
                        BaseXYVector start = new BaseXYVector()
                        {
                            x = isright ? vect1.x : scale_bounds - vect1.x,
                            y = vect1.y
                        };
                        // With no end vector, the mirrored start point alone gives the left and
                        // top margin.
                        if (!(values[1] is BaseXYVector vect2))
                        {
                            return new Thickness(start.x, start.y, 0, 0);
                        }

                        BaseXYVector end = new BaseXYVector()
                        {
                            x = isright ? vect2.x : scale_bounds - vect2.x,
                            y = vect2.y
                        };

                        // The smaller mirrored x is the left edge: with bounds 500 on the left
                        // side, x values of 120 and 300 become 380 and 200, so the margin starts
                        // at 200.
                        double offsetx = start.x < end.x ? start.x : end.x;
                        // The smaller y puts the margin at the top edge whichever point is higher.
                        double offsety = start.y < end.y ? start.y : end.y;

                        return new Thickness(offsetx, offsety, 0, 0);
                    }
                }
            }

            return new Thickness(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
