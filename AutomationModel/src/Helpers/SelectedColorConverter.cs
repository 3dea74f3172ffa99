/*
 * WPF converters that turn a selection state, and optionally a mouse-over state, into a foreground
 * brush. They return black when active and otherwise the SolidColorBrush passed as
 * ConverterParameter. Any other input gives Binding.DoNothing, so the bound target keeps its
 * current value.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Converter from Brushes to SelectedColor and back for the XAML as needed for ButtonStyleBlackFontSwitcher and SelectorStyle
    /// </summary>
	public class SelectedColorConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool isselected)
            {
                // Only a SolidColorBrush parameter is used; any other brush or a missing parameter
                // falls through to DoNothing.
                if (parameter is SolidColorBrush nonselectedcolor)
                {
                    if (isselected)
                    {
                        return Brushes.Black;
                    }
                    else
                    {
                        return nonselectedcolor;
                    }
                }
            }
            return Binding.DoNothing;
        }
        /// <summary>
        /// Returning DoNothing means a two-way binding never writes back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    public class MultiSelectedColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The values must come in the order selected, then mouse-over, and both must be bool.
            if (values != null && values.Length == 2) // we should make sure it's only 2
            {
                if (values[0] is bool isselected && values[1] is bool ismouseover)
                {
                    if (parameter is SolidColorBrush nonselectedcolor)
                    {
                        // Either state alone is enough to give black.
                        if (isselected || ismouseover)
                        {
                            return Brushes.Black;
                        }
                        else
                        {
                            return nonselectedcolor;
                        }
                    }
                }
            }
            return Binding.DoNothing;
        }

        /// <summary>
        /// This throws, so a binding that uses this converter has to stay one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
