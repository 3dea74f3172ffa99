/*
 * Turns a TextualStateType value into a brush for a WPF binding. Message gets no brush, Error gets
 * light salmon, and any other state or any non-enum value gets red.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace WELRORA.CondorSigma
{
    [ValueConversion(typeof(double), typeof(Brush))]
    public class TextualStateTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush brush;

            // A null value leaves the target property unchanged instead of coloring it.
            if (value == null)
                return (Binding.DoNothing);

            if (value.GetType() == typeof(TextualStateType))
            {
                switch ((TextualStateType)value)
                {
                    case TextualStateType.Message:
                        brush = null;
                        break;

                    case TextualStateType.Error:
                        brush = Brushes.LightSalmon;
                        break;

                    default:
                        brush = Brushes.Red;
                        break;
                }
                return (brush);
            }

            return (Brushes.Red);
        }

        /// <summary>
        /// Conversion runs one way only; returning Binding.DoNothing leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Binding.DoNothing);
        }
    }
}
