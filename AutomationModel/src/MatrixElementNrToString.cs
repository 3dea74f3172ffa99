using System;
using System.Globalization;
using System.Windows.Data;

namespace AutomationModel
{
    /// <summary>
    /// Shows a matrix element row/column number (or a leadframe slot number): 0 all, -1 random,
    /// -2 select during run, -3 random in parent, -4 set remotely; 1 and up are shown as the number.
    /// </summary>
    public class MatrixElementNrToString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int nr))
            {
                return value?.ToString() ?? string.Empty;
            }
            switch (nr)
            {
                case Entries.MatrixSelectionMode.ExecuteAll: return Resources.All;
                case Entries.MatrixSelectionMode.Random: return Resources.Random;
                case Entries.MatrixSelectionMode.SelectDuringRun: return Resources.Select_during_run;
                case Entries.MatrixSelectionMode.RandomInParent: return Resources.Random_in_parent;
                case Entries.MatrixSelectionMode.SetRemotely: return Resources.SetRemotely;
                default: return nr.ToString(culture ?? CultureInfo.InvariantCulture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
