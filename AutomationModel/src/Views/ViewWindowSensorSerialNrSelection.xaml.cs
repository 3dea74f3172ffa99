namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Dialog in which the operator picks the sensor of the tester by serial number; its
    /// DataContext is a ViewModelSensorSerialNrSelection. Only OK sets DialogResult to true.
    /// </summary>
    public partial class ViewWindowSensorSerialNrSelection : Window
    {
        public ViewWindowSensorSerialNrSelection()
        {
            this.InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                this.DialogResult = true;
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
