using System.Windows;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Edits the tester specific settings of the automation given as DataContext. The bindings
    /// change the automation directly.
    /// </summary>
    public partial class ViewWindowTesterSpecificAutomationSettings : Window
    {
        public ViewWindowTesterSpecificAutomationSettings()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            DialogResult = true;
            Close();
        }
    }
}
