using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Asks for the name of an element; OK is enabled only for an available name, and only OK sets
    /// DialogResult to true.
    /// </summary>
    public partial class ViewWindowEditElement : Window
    {
        public ViewWindowEditElement(ViewModelEditElement viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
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
