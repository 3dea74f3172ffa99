using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The start of the program: App.xaml opens the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// True on the first start after the program was updated; the main window then composes its MEF module lists anew.
        /// </summary>
        public static bool JustBeenUpdated { get; set; }

        /// <summary>
        /// Opens the log file (in Logs\, as the menu item "Start new log file" does) before the main window starts.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                WELRORA.UtilsManaged.Utils.StartNewLogfile();
            }
            catch (System.Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
            base.OnStartup(e);
        }
    }
}
