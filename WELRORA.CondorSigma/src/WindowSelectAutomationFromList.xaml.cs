using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lets the operator choose which of several automations (e.g. all matching one barcode) runs.
    /// </summary>
    public partial class WindowSelectAutomationFromList : Window
    {
        public WindowSelectAutomationFromList(List<MACR_Automations> automations)
        {
            InitializeComponent();
            // The main window owns the dialog once it is shown.
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != this && mainWindow.IsLoaded)
                Owner = mainWindow;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            listAutomations.ItemsSource = automations;
        }

        /// <summary>
        /// The automation chosen; null when none is selected.
        /// </summary>
        public MACR_Automations GetSelectedAutomation()
        {
            return listAutomations.SelectedItem as MACR_Automations;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Accept();
        }

        private void ListAutomations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Accept();
        }

        /// <summary>
        /// Closes with OK only when an automation is selected.
        /// </summary>
        private void Accept()
        {
            if (GetSelectedAutomation() != null)
                DialogResult = true;
        }
    }
}
