/*
 * Multi-binding converter that returns false when the user group number from the second binding
 * appears in the user group list from the first binding, and true otherwise. It needs exactly two
 * values: a List<UGRP_UserGroups> first and a boxed byte second. Any other shape returns true, and
 * so does a number boxed as int instead of byte.
 */
using System;
using System.Linq;
using WELRORA.SPCDatabase;
using System.Windows.Data;
using System.Collections.Generic;


namespace WELRORA.CondorSigma.Converters
{
    public class UserGroupNrExcludedOrIncluded : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Count() == 2 && values[0] is List<UGRP_UserGroups> && values[1] != null && 
                values[1].GetType() == typeof(byte))
            {
                byte ugnr = (byte)values[1];
                List<UGRP_UserGroups> ausergroup = values[0] as List<UGRP_UserGroups>;
                if (ausergroup != null && ausergroup.Exists(ug => ug.UGRP_UserGroupNr == ugnr))
                {
                    return false;
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
