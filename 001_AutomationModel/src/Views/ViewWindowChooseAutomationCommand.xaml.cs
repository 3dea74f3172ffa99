using System.Windows;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    /// <summary>
    /// Lets the operator pick the type of the automation entry to add.
    /// </summary>
    public partial class ViewWindowChooseAutomationCommand : Window
    {
        public ViewWindowChooseAutomationCommand(ViewModelWindowChooseAutomationEntryType viewmodel)
        {
            InitializeComponent();
            DataContext = viewmodel;
        }
    }
}
