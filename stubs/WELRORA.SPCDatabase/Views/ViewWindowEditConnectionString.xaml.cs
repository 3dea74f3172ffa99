// Stands in for the data layer's window in which the database connection string is edited.
using System;
using System.Windows;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCDatabase.Views
{
    /// <summary>
    /// Edits the database connection; Save writes it to the configuration file and closes with
    /// true, so the caller can restart the program with it.
    /// </summary>
    public partial class ViewWindowEditConnectionString : Window
    {
        private readonly ViewModelEditConnectionString _viewModel;

        public ViewWindowEditConnectionString(ViewModelEditConnectionString viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.Save();
                DialogResult = true;
            }
            catch (ArgumentException ex)
            {
                // A malformed connection string: the operator corrects it.
                Utils.MessageBoxImpl.MessageBoxShow(this, ex.Message, "Connection string", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
