using System.Windows;

namespace AutomationModel.Views
{
    /// <summary>
    /// Edits the tester specific settings of the automation given as DataContext.
    /// </summary>
    public partial class ViewWindowTesterSpecificAutomationSettings : Window
    {
        public ViewWindowTesterSpecificAutomationSettings()
        {
            InitializeComponent();
        }
    }
}
