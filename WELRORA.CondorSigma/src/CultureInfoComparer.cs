using System;
using System.Collections.Generic;
using System.Globalization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Orders cultures alphabetically on the name they are shown with, for culture lists.
    /// </summary>
    public class CultureInfoComparer : IComparer<CultureInfo>
    {
        public int Compare(CultureInfo x, CultureInfo y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int result = string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture);
            // Equal display names (e.g. a neutral and a specific culture) are kept apart by name.
            return result != 0 ? result : string.CompareOrdinal(x.Name, y.Name);
        }
    }
}
