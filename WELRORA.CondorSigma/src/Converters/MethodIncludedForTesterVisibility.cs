/*
 * Maps a method number to a Visibility: Collapsed when the static tester setting number is 0 or
 * when the repository marks that method as excluded for the setting, and Visible otherwise. This
 * static field is separate from the one in the automation converter, so setting one leaves the
 * other unchanged.
 */
using System;
using WELRORA.SPCDatabase;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.CondorSigma.Converters
{
    public class MethodIncludedForTesterVisibility : IValueConverter
    {
        private IDataRepository repository = DataRepository.GetInstance();
        public static int TesterSettingNr = 0;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (TesterSettingNr == 0)
            {
                return Visibility.Collapsed;
            }

            // A negative setting number, a null value or a non-int value skips the exclusion check
            // and ends at Visible.
            if (repository != null && TesterSettingNr > 0 && value != null && value.GetType() == typeof(int))
            {
                int methodnr = (int)value;
                if (repository.IsMethodTesterExcluded(methodnr, TesterSettingNr))
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
