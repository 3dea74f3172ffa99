/*
 * Dialog whose data context is the supplied view model. The OK handler logs the click and closes
 * with a true dialog result, so the caller's ShowDialog returns true; an exception on closing goes
 * to HandleException.
 */
namespace AutomationModel.Views
{
    using AutomationModel.ViewModels;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class ViewWindowCreateOrChoosePattern : Window
    {
        public ViewWindowCreateOrChoosePattern(ViewModelCreateChoosePattern viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonOK_Click");
            try
            {
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
