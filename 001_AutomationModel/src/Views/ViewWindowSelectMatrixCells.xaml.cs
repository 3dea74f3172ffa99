using System.Windows;
using AutomationModel.ViewModels;

namespace AutomationModel.Views
{
    /// <summary>
    /// Dialog to select matrix cells or lead frame slots
    /// </summary>
    public partial class ViewWindowSelectMatrixCells : Window
    {
        public ViewWindowSelectMatrixCells(ViewModelSelectMatrixCells viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
