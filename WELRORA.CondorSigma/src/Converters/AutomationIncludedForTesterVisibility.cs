/*
 * Maps an automation number to a Visibility: Collapsed when the static tester setting number is 0
 * or when the repository marks that automation as excluded for the setting, and Visible otherwise.
 * The setting number is a static field, so one value is shared by every instance of this
 * converter.
 */
using System.Windows;
using System.Windows.Data;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Converters
{
    public class AutomationIncludedForTesterVisibility : IValueConverter
    {
        private IDataRepository repository = DataRepository.GetInstance();
        public static int TesterSettingNr = 0;
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (TesterSettingNr == 0)
            {
                return Visibility.Collapsed;
            }

            // A negative setting number, a null value or a value that is not a boxed int skips the
            // lookup and falls through to Visible.
            if (repository != null && TesterSettingNr > 0 && value != null && value.GetType() == typeof(int))
            {
                int automationnr = (int)value;
                if (repository.IsAutomationTesterExcluded(automationnr, TesterSettingNr))
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
