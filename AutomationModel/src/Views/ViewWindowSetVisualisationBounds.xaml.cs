using System;
using System.Windows;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Views
{
    /// <summary>
    /// Edits the bounds of the area drawn in the automation editor; only OK applies them.
    /// </summary>
    public partial class ViewWindowSetVisualisationBounds : Window
    {
        public ViewWindowSetVisualisationBounds(ViewModelSetVisualisationBounds viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                (DataContext as ViewModelSetVisualisationBounds).Apply();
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
