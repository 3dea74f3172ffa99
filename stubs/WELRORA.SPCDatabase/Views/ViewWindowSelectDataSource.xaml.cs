// Stands in for the data layer's window in which the SQL Server instance of the database is chosen.
using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase.Views
{
    /// <summary>
    /// Lets the user choose or type the SQL Server instance; OK with a data source confirms it.
    /// </summary>
    public partial class ViewWindowSelectDataSource : Window
    {
        private readonly ViewModelSelectDataSource _viewModel;

        public ViewWindowSelectDataSource(ViewModelSelectDataSource viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        private async void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            buttonSearch.IsEnabled = false;
            try
            {
                await _viewModel.SearchNetworkAsync();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            finally
            {
                buttonSearch.IsEnabled = true;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void ListDataSources_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Accept();
        }

        private void Accept()
        {
            if (!string.IsNullOrWhiteSpace(_viewModel.Selected))
            {
                _viewModel.Selected = _viewModel.Selected.Trim();
                DialogResult = true;
            }
        }
    }
}
