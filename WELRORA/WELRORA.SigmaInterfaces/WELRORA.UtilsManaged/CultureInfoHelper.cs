using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Switches the cultures of the program and tells which languages are written from top to
    /// bottom (the traditional Mongolian script).
    /// </summary>
    public static class CultureInfoHelper
    {
        /// <summary>
        /// Raised after <see cref="ChangeLocale"/> switched to another user interface culture.
        /// </summary>
        public static event EventHandler<UICultureChangedEventArgs> UICultureChanged;

        /// <summary>
        /// Makes the cultures current for this thread and for threads started later; a null
        /// culture leaves that culture as it is.
        /// </summary>
        public static void ChangeLocale(CultureInfo culture, CultureInfo uiCulture)
        {
            if (culture != null)
            {
                Thread.CurrentThread.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }

            if (uiCulture != null && !uiCulture.Equals(Thread.CurrentThread.CurrentUICulture))
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
                UICultureChanged?.Invoke(null, new UICultureChangedEventArgs(uiCulture));
            }
        }

        /// <summary>
        /// True for a culture written in the traditional Mongolian script (mn-Mong…).
        /// </summary>
        public static bool IsTopToBottomLanguage(CultureInfo culture)
        {
            for (CultureInfo c = culture; c != null && !Equals(c, CultureInfo.InvariantCulture); c = c.Parent)
            {
                if (c.Name.Equals("mn-Mong", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the text holds characters of the Mongolian script (U+1800 to U+18AF).
        /// </summary>
        public static bool IsTopToBottomText(string text)
        {
            return text != null && text.Any(ch => ch >= '\u1800' && ch <= '\u18AF');
        }
    }
}
