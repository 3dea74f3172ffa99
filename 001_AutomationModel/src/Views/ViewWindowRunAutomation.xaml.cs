using System.Windows;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    /// <summary>
    /// Non-modal window that runs an automation and shows its progress and messages.
    /// </summary>
    public partial class ViewWindowRunAutomation : Window
    {
        public ViewWindowRunAutomation(ViewModelWindowRunAutomation viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }
    }
}
