using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Lets the operator pick the type of the automation entry to add; DialogResult is true only
    /// when an entry was chosen.
    /// </summary>
    public partial class ViewWindowChooseAutomationCommand : Window
    {
        public ViewWindowChooseAutomationCommand(ViewModelWindowChooseAutomationEntryType viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            // A cancelled pattern or fiducial choice keeps this dialog open.
            try
            {
                if ((DataContext as ViewModelWindowChooseAutomationEntryType).ConfirmSelection(this))
                {
                    DialogResult = true;
                    Close();
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
