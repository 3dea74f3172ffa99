/*
 * Dialog for picking a number, with the view model as data context. The second constructor also
 * sets the title and seeds the view model's Number. OK closes with a true dialog result. Cancel
 * closes without setting one, so ShowDialog returns false.
 */
namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using AutomationModel.ViewModels;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class ViewWindowChooseNumberRandomise : Window
    {
        public ViewWindowChooseNumberRandomise(ViewModelViewWindowChooseNumberRandomise viewmodel)
        {
            this.InitializeComponent();
            this.DataContext = viewmodel;
        }
        /// <summary>
        /// Chains to the first constructor so InitializeComponent and DataContext run before the
        /// cast reads the view model back. The cast yields the same object that was passed in, so
        /// defaultNumber lands on the caller's view model.
        /// </summary>
        public ViewWindowChooseNumberRandomise(ViewModelViewWindowChooseNumberRandomise viewmodel, string title, int defaultNumber)
            : this(viewmodel)
        {
            this.Title = title;
            (this.DataContext as ViewModelViewWindowChooseNumberRandomise).Number = defaultNumber;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonCancel_Click");
            try
            {
                this.Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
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
