/*
 * Defines eight routed UI commands for the main window as static instances. Each has its menu
 * text, a name taken from its field by nameof, and this class as owner type, so bindings and
 * handlers share the same objects.
 */
using System.Windows.Input;

namespace WELRORA.CondorSigma.Command
{
    /// <summary>
    /// The commands of the main window's menu; MainWindow.xaml binds them to its Execute*_Click handlers.
    /// </summary>
    public static class MainWindowCommands
    {
        /// <summary>
        /// Resource texts are read only once, when the class is first used, so a later culture
        /// change does not alter these commands' text.
        /// </summary>
        public static readonly RoutedUICommand MainLogin = new RoutedUICommand(Resources.Login, nameof(MainLogin), typeof(MainWindowCommands));

        public static readonly RoutedUICommand Shutdown = new RoutedUICommand(Resources.Shutdown, nameof(Shutdown), typeof(MainWindowCommands));

        public static readonly RoutedUICommand HelpAbout = new RoutedUICommand(Resources.About, nameof(HelpAbout), typeof(MainWindowCommands));

        public static readonly RoutedUICommand ViewLogfile = new RoutedUICommand(Resources.View_logfile, nameof(ViewLogfile), typeof(MainWindowCommands));

        /// <summary>
        /// From here on the texts are fixed English strings, not resources.
        /// </summary>
        public static readonly RoutedUICommand ViewAllLogfiles = new RoutedUICommand("View all log files", nameof(ViewAllLogfiles), typeof(MainWindowCommands));

        public static readonly RoutedUICommand SendLogfile = new RoutedUICommand("Send log file", nameof(SendLogfile), typeof(MainWindowCommands));

        public static readonly RoutedUICommand Stop = new RoutedUICommand("Stop", nameof(Stop), typeof(MainWindowCommands));

        public static readonly RoutedUICommand Help = new RoutedUICommand("Help", nameof(Help), typeof(MainWindowCommands));
    }
}
