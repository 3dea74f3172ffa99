using System.Windows;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    /// <summary>
    /// Edits the bounds of the work area drawn in the automation editor.
    /// </summary>
    public partial class ViewWindowSetVisualisationBounds : Window
    {
        public ViewWindowSetVisualisationBounds(ViewModelSetVisualisationBounds viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }
    }
}
