using System;
using System.ComponentModel;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;

namespace AutomationModel.Views
{
    /// <summary>
    /// Non-modal window that runs an automation and shows its progress and messages. While it is
    /// open it is the parent of the dialogs the run shows.
    /// </summary>
    public partial class ViewWindowRunAutomation : Window
    {
        private readonly ViewModelWindowRunAutomation _viewmodel;

        public ViewWindowRunAutomation(ViewModelWindowRunAutomation viewmodel)
        {
            InitializeComponent();
            _viewmodel = viewmodel;
            DataContext = viewmodel;
            Loaded += ViewWindowRunAutomation_Loaded;
            Closing += ViewWindowRunAutomation_Closing;
        }

        private void ViewWindowRunAutomation_Loaded(object sender, RoutedEventArgs e)
        {
            GenericRunSettings.ParentWindow = this;
            if (_viewmodel.StartWhenShown)
            {
                _viewmodel.PerformAutomation();
            }
        }

        private void ViewWindowRunAutomation_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _viewmodel.WindowClosing();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
