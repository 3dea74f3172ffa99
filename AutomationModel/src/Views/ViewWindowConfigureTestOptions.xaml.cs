/*
 * Dialog that binds the window to its view model and narrows the test options grid's data context
 * to the view model's TestAtPositionEntry, so that grid's bindings resolve against that entry.
 * Close logs the click and closes with a true dialog result.
 */
namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using AutomationModel.ViewModels;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class ViewWindowConfigureTestOptions : Window
    {
        public ViewWindowConfigureTestOptions(ViewModelConfigureTestOptions viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
            gridTestOptions.DataContext = viewmodel.TestAtPositionEntry;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
			Utils45.OperatorLogSend(this, "ButtonClose_Click");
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
