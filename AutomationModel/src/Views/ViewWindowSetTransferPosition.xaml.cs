using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Asks for the relative position by which the selected entries are shifted; the caller sets
    /// the DataContext and applies the shift only after OK.
    /// </summary>
    public partial class ViewWindowSetTransferPosition : Window
    {
        public ViewWindowSetTransferPosition()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                DialogResult = true;
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
