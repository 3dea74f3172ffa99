using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The user interface culture that <see cref="CultureInfoHelper.ChangeLocale"/> switched to.
    /// </summary>
    public class UICultureChangedEventArgs : EventArgs
    {
        public UICultureChangedEventArgs(CultureInfo newUICulture)
        {
            NewUICulture = newUICulture;
        }

        public CultureInfo NewUICulture { get; }
    }
}
