/*
 * Converts in both directions between stored byte arrays and BarcodeStringParser objects, handing
 * each direction to the repository singleton, which is fetched again on every call. Convert
 * accepts only a value of exact type byte[], and ConvertBack accepts only one of exact type
 * BarcodeStringParser. Any other input, or a missing repository, yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma.Converters
{
    public class BarcodeParserToBarcodeParserString : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDataRepository repository = DataRepository.GetInstance();
            if(value != null && repository != null && value.GetType() == typeof(byte[]))
            {
                byte[] dataobject = (byte[])value;
                return repository.GetBarcodeStringParser(dataobject);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IDataRepository repository = DataRepository.GetInstance();
            if (value != null && repository != null && value.GetType() == typeof(BarcodeStringParser))
            {
                BarcodeStringParser bsp = value as BarcodeStringParser;
                if (bsp != null)
                {
                    // Whatever SetBarcodeStringParser returns is the value written back to the
                    // bound source.
                    return repository.SetBarcodeStringParser(bsp);
                }
            }
            return null;
        }
    }
}
