/*
 * Value converter that shows the X offset of the test image processing position stored for an
 * entry. It finds the entry's index in its parent's AutomationEntries and formats that index as a
 * string key, so the fourth entry uses key "3". It returns DistX scaled by 1E6, or 0.0 when the
 * value does not wrap a TestImageProcessingEntry or no position exists for that key.
 */
using AutomationModel.Entries;
using System;
using System.Windows.Data;
using WELRORA.CondorSigma;

namespace AutomationModel.Converters
{
    public class IndexedAutomationEntryToTestPositionOffsetXConverter : IValueConverter
    {
        public IndexedAutomationEntryToTestPositionOffsetXConverter()
        { }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IndexedAutomationEntry indexentry)
            {
                if (indexentry.Item is TestImageProcessingEntry error)
                {
                    string key = string.Format("{0}", error.GetParent().AutomationEntries.IndexOf(error));
                    TestImageProcessingPosition pos = error.GetParent().GetTestImageProcessingPosition(key);
                    if (pos != null)
                    {
                        return pos.DistX * 1E6;
                    }
                }
            }
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
