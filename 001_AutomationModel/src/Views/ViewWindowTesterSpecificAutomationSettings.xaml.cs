using System.ComponentModel;
using System.Windows;
using AutomationModel.Entries;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Edits the tester specific settings of the automation given as DataContext. The bindings
    /// change the automation directly; closing without OK puts the values back as they were.
    /// </summary>
    public partial class ViewWindowTesterSpecificAutomationSettings : Window
    {
        private bool _useTableMapping;
        private bool _useConcentricityCorrection;
        private bool _autoSaveAutomation;
        private double _automationSaveInterval;

        public ViewWindowTesterSpecificAutomationSettings()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var automation = DataContext as Automation;
                if (automation != null)
                {
                    _useTableMapping = automation.UseTableMapping;
                    _useConcentricityCorrection = automation.UseConcentricityCorrection;
                    _autoSaveAutomation = automation.AutoSaveAutomation;
                    _automationSaveInterval = automation.AutomationSaveInterval;
                }
            };
            Closing += ViewWindowTesterSpecificAutomationSettings_Closing;
        }

        /// <summary>
        /// An auto-save interval must be positive, since the save timer refuses zero or less.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            var automation = DataContext as Automation;
            if (automation != null && automation.AutoSaveAutomation && automation.AutomationSaveInterval <= 0)
            {
                Utils.MessageBoxImpl.MessageBoxShow("The save interval must be more than 0 seconds.", Title, MessageBoxButton.OK);
                return;
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closing other than by OK (Cancel, Escape, the title bar) restores the values.
        /// </summary>
        private void ViewWindowTesterSpecificAutomationSettings_Closing(object sender, CancelEventArgs e)
        {
            var automation = DataContext as Automation;
            if (DialogResult != true && automation != null)
            {
                automation.UseTableMapping = _useTableMapping;
                automation.UseConcentricityCorrection = _useConcentricityCorrection;
                automation.AutoSaveAutomation = _autoSaveAutomation;
                automation.AutomationSaveInterval = _automationSaveInterval;
            }
        }
    }
}
