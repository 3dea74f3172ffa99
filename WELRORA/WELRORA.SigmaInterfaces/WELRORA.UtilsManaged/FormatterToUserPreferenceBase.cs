using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Turns a stored value into the text shown in the user's preferred unit. Convert has
    /// the shape of a WPF value converter's but the class does not need WPF, so model code that
    /// formats values also runs where WPF is missing.
    /// </summary>
    public abstract class FormatterToUserPreferenceBase
    {
        protected abstract double Factor { get; }

        protected abstract int Decimals { get; }

        /// <summary>
        /// The stored value (any number) as text in the preferred unit; an empty text for null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            double stored = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return (stored * Factor).ToString("F" + Decimals, culture ?? CultureInfo.CurrentCulture);
        }
    }
}
