namespace AutomationModel.Views
{
    using System;
    using System.Windows;
    using AutomationModel.ViewModels;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Dialog in which the operator locates a fiducial by hand; its DataContext is a
    /// ViewModelFiducialLocator, whose load, close and unload commands follow the window's life.
    /// </summary>
    public partial class ViewWindowFiducialLocator : Window
    {
        public ViewWindowFiducialLocator()
        {
            this.InitializeComponent();
            this.Loaded += (s, e) => Execute(vm => vm.LoadCommand, null);
            this.Closing += (s, e) => Execute(vm => vm.CloseCommand, e);
            this.Closed += ViewWindowFiducialLocator_Closed;
        }

        /// <summary>
        /// The camera control and status bar elements belong to the tester and are shown again in
        /// later windows, so they are released here by dropping the DataContext.
        /// </summary>
        private void ViewWindowFiducialLocator_Closed(object sender, EventArgs e)
        {
            Execute(vm => vm.UnLoadCommand, null);
            this.DataContext = null;
        }

        private void Execute(Func<ViewModelFiducialLocator, System.Windows.Input.ICommand> command, object parameter)
        {
            try
            {
                var viewmodel = this.DataContext as ViewModelFiducialLocator;
                var cmd = viewmodel == null ? null : command(viewmodel);
                if (cmd != null && cmd.CanExecute(parameter))
                {
                    cmd.Execute(parameter);
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
