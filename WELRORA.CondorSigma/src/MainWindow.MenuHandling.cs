/*
 * Handles the main window's menu, command and button events: the role flags set at login,
 * shutdown, help and log viewing, showing and resolving errors, creating, updating, populating,
 * deleting and reconnecting the SPC database, system backup and restore, configuration reports,
 * stacklight colour editing, and tool windows such as the image processing editor and the wafer
 * map. Most handlers first call Utils45.OperatorLogSend and then wrap their work in a try/catch
 * that passes any exception to Utils.HandleException, so a failing action does not escape the
 * event. Long work runs through WindowModalPleaseWait.doAction or Task.Run. Work that finishes on
 * a background delegate hands its UI refresh to QueueInvoke. Actions that change the database
 * connection end in RestartApplication, which ends the process after a confirmation dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel.Composition;
using Xceed.Wpf.DataGrid;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses.Users;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Threading;
using System.IO;

using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using WELRORA.XceedDatagridExtensions;
using System.Drawing;
using Size = System.Windows.Size;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.Extensions;
using WELRORA.SPCDatabase.ViewModels;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using WELRORA.WafermapBitmapManipulation;
using WELRORA.SemiE10SystemStateManager;
using System.Configuration;
using WELRORA.CondorSigma.Converters;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, INotifyPropertyChanged, IRecipeExecutionEngine, WELRORA.SigmaInterfaces.IUserRightsEvaluator, IMEFCompositionRoot, IUserControlWithAuthorisations, WELRORA.SigmaInterfaces.ICalibrationPropertiesProvider
    {        
#pragma warning disable 67
        /// <summary>
        /// Can be used from ViewModel to implement INotifyPropertyChanged, 
        /// and to bind ViewModel (DataContext) to View (WPF UerControl)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 67

        #region Menu handling

        #region Login

        
        /// <summary>
        /// Indicates whether debug features are shown. Always false.
        /// </summary>
        public bool IsDebug { get { return false; } }

        /// <summary>
        /// Shows special GUI elements to operators with Developer privileges.
        /// </summary>
        public bool IsDeveloper
        {
            // Reads the _isDeveloper backing field; the setter is private, so only code inside
            // this class can change the flag.
            get { return _isDeveloper; }
            private set
            {
                // PropertyChanged is raised only when the value really changes, so bindings are
                // not refreshed when a login assigns the same value again.
                if (_isDeveloper != value)
                {
                    _isDeveloper = value;
                    OnPropertyChanged ("IsDeveloper");
                }
            }
        }

        /// <summary>
        /// Shows special GUI elements to operators with WELRORA privileges. Enables export of recipe packages.
        /// </summary>
        public bool IsWELRORAUser
        {
            get { return _isWELRORAUser; }
            private set
            {
                if (_isWELRORAUser != value)
                {
                    _isWELRORAUser = value;
                    OnPropertyChanged ("IsWELRORAUser");
                    // ShowErrorInfoIcon depends on both NrOfNewErrors and this flag, so it is
                    // recomputed whenever the flag changes.
                    ShowErrorInfoIcon = EvaluateShowErrorInfoIcon(NrOfNewErrors, IsWELRORAUser);
                }
            }
        }

        /// <summary>
        /// Shows special GUI elements to operators with Engineer privileges. Enables viewing and selecting methods on the method page.
        /// </summary>
        public bool IsEngineer
        {
            get { return _isEngineer; }
            private set
            {
                if (_isEngineer != value)
                {
                    _isEngineer = value;
                    OnPropertyChanged ("IsEngineer");
                }
            }
        }

        /// <summary>
        /// Shows special GUI elements to operators with Supervisor privileges. Includes resolving errors, and editing database settings. 
        /// The database is updated/populated through this button. Change stacklight setting.
        /// </summary>
        public bool IsSupervisor
        {
            get { return _isSupervisor; }
            private set
            {
                if (_isSupervisor != value)
                {
                    _isSupervisor = value;
                    OnPropertyChanged ("IsSupervisor");
                }
            }
        }

        /// <summary>
        /// Shows special GUI elements to operators with Operator privileges.
        /// Has system restart shortcuts activated.
        /// </summary>
        public bool IsOperator
        {
            get { return _isOperator; }
            private set
            {
                if (_isOperator != value)
                {
                    _isOperator = value;
                    OnPropertyChanged ("IsOperator");
                }
            }
        }



        /// <summary>
        /// Start the login procedure. Open user login window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteMainLogin_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // OperatorLogSend is called before the try block, so the click is logged even if
            // opening the login window throws.
            Utils45.OperatorLogSend(this);            try
            {
                WindowLogonUser loginWindow = new WindowLogonUser(this);

                // ShowDialog blocks until the login window closes. After that, PropertyChanged is
                // raised for MachineParameters so bindings re-read whatever the login changed.
                loginWindow.ShowDialog();
                OnPropertyChanged("MachineParameters");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }
        #endregion Login

        #region System Functionality
        private void ExecuteShutdown_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // Decides whether the start-as-WELRORA-user option survives this shutdown. A
                // WELRORA user is asked only when the option is currently on; every other user has
                // it cleared.
                if (IsWELRORAUser)
                {
                    // The prompt defaults to No, so the option survives a WELRORA-user shutdown
                    // only when the operator explicitly answers Yes.
                    if (MachineParameters.StartupAsWelroraUser && (MessageBoxResult.No == Utils.MessageBoxImpl.MessageBoxShow(this, WELRORA.CondorSigma.Resources.Start_as_WELRORA_user_option_is_enabled_Do_you_want_to_keep_this_setting, WELRORA.CondorSigma.Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)))
                    {
                        MachineParameters.StartupAsWelroraUser = false;
                    }
                }
                else
                {
                    // Any other user shutting down always clears the option, so the next start
                    // does not log in with WELRORA rights.
                    MachineParameters.StartupAsWelroraUser = false;
                }


                // AvailableExportTypes may be null. Only the exporters that implement IDisposable
                // are disposed, and this happens before the window closes.
                if (MachineParameters.AvailableExportTypes != null)
                {
                    foreach (ISPCDataExport ispcDataExport in MachineParameters.AvailableExportTypes)
                    {
                        IDisposable disposableExporter = ispcDataExport as IDisposable;
                        if (disposableExporter != null)
                        {
                            disposableExporter.Dispose();
                        }
                    }
                }

                // Close runs the window's normal closing path after the exporters have been
                // released; any exception from it is caught below.
                Close ();

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        
        /// <summary>
        /// Shows details about the selected error message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteViewError_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // The handler does nothing unless the sender is a ListView whose selected item is
                // a BaseError.
                ListView listView = sender as ListView;
                if (listView != null)
                {
                    BaseError error = listView.SelectedItem as BaseError;
                    if (error != null)
                    {
                        // The error shows its own details dialog, owned by this window.
                        error.MessageBoxShow(this);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }


        #endregion System Functionality

        #region Help

        /// <summary>
        /// Shows the About window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteHelpAbout_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Owner is set so the About box stays above the main window while ShowDialog blocks.
            AboutBox aboutBox = new AboutBox(Assembly.GetEntryAssembly()) { Owner = this };
            aboutBox.ShowDialog();
        }

        /// <summary>
        ///   Opens the log of today's data using a viewer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteViewLogfile_Click (object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend (this);
            WELRORA.UtilsManaged.Utils.ViewLogfile();
        }

        /// <summary>
        /// Opens the folder with the all the logs using a viewer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteViewAllLogfiles_Click (object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend (this);
            WELRORA.UtilsManaged.Utils.ViewAllLogfiles();
        }

        /// <summary>
        /// Sends the log files to the support address. Does not ask anything.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSendLogfile_Click (object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend (this);            try
            {
                // Sends the logs without asking the operator; a failure to send is handled like
                // any other exception.
                WELRORA.UtilsManaged.Utils.SendLogfile ("support@vendor.example");
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        #endregion Help

        /// <summary>
        /// Stops the current recipe execution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteStop_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // When no Tester exists, the stop command does nothing.
                if (Tester != null)
                {
                    Tester.Abort (false); // No critical parameters are changed. The system can continue.
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ExecuteHelp_Click(object sender, ExecutedRoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);        }

        /// <summary>
        /// Button clicked to resolve error.
        /// Note that only supervisorauthorisations is enough to do this, it is already made sure before resolving that the Button is not visible if not having correct authorisations.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnErrorResolve_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                User user = MachineParameters.CurrentUser;

                // A missing current user counts as unauthorised. Any user below
                // OperatorLevels.Expert gets a failure message and the error is left unresolved.
                if(user == null || user.OperatorLevel < WELRORA.CondorSigma.User.OperatorLevels.Expert)
                {
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxFail(this, WELRORA.CondorSigma.Resources.Resolving_errors_requires_a_user_with_supervisor_privileges);
                    return;
                }

                // The button's DataContext is the error row it is bound to. If the sender is not a
                // Button, the cast throws and the catch below handles it. If the DataContext is
                // not a BaseError, nothing is resolved.
                BaseError error = ((Button)sender).DataContext as BaseError;

                if (error != null)
                {
                    error.Resolve(this);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Button is clicked to go to the company website
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnVisitWelroraWebsite_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            WELRORA.UtilsManaged.Utils.LaunchUrl("http://www.vendor.example", false); // Launching using web browser.
        }

        /// <summary>
        /// Requests the user to select local database. Only available to supervisors
        /// </summary>
        /// <returns>true if yes</returns>
        private bool UseLocalDB()
        {

            // Returns true only when the operator answers Yes in the dialog service's prompt.
            return _dialogService.ShowYesNoMessageBox("Select...","Do you want to use a Microsoft SQL LocalDb instance?");
        }

        /// <summary>
        /// Function to let user know he has to manually exit the program for settings to take effect
        /// </summary>
        private void RestartApplication()
        {
            // The confirmation's result is not checked; Environment.Exit(0) always follows.
            // Callers therefore never continue past this call, and the process ends without the
            // window's normal close sequence.
            _dialogService.ShowConfirmationMessageBox("Restarting...", "To apply the changes you need to restart the application." + Environment.NewLine +
                                                                        "Press Ok to shut down and restart the application.");
            Environment.Exit(0);
        }

        /// <summary>
        /// Prompt the user for a specific Datasource for the database connection
        /// </summary>
        /// <returns>The selected SQL Datasource</returns>
        private string SelectDataSource()
        {
            try
            {
                //Launch the datasource selection window
                ViewModelSelectDataSource viewModel = new ViewModelSelectDataSource();
                Window window = new WELRORA.SPCDatabase.Views.ViewWindowSelectDataSource(viewModel);

                window.Owner = this;
                // ShowDialog returns a nullable bool. Only an explicit true, together with a
                // non-empty selection, changes the repository.
                var result = window.ShowDialog();

                // if the user selected a datasource, update the config files
                if (result == true && !string.IsNullOrEmpty(viewModel.Selected))
                {
                    string source = viewModel.Selected;

                    //Update config file
                    if (!string.IsNullOrEmpty(source))
                    {
                        //Build the connection string
                        SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
                        // The builder gets only the data source, plus integrated security when the
                        // source is a LocalDb instance. For example, a LocalDb source yields "Data
                        // Source=<source>;Integrated Security=True", while any other source yields
                        // only the Data Source part.
                        sqlBuilder.DataSource = source;
                        if (source.IsLocalDb())
                        {
                            _repository.IsLocalDb = true;
                            sqlBuilder.IntegratedSecurity = true;
                        }
                        else
                        {
                            _repository.IsLocalDb = false;
                        }

                        //Update configuration
                        _repository.DataContext = new SPCDatabaseEntities(new EntityConnection(sqlBuilder.ToString().ToEntityConnectionString()));
                    }

                    // Returns the chosen source. Null is returned on cancel, on an empty
                    // selection, or after an exception has been handled.
                    return source;
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            return null;
        }


        #region Database Management

        /// <summary>
        /// Create database button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCreateDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                //Prompt user for datasource
                string source = SelectDataSource();
                // A null source means the dialog was cancelled or failed, so no database is
                // created.
                if (source != null)
                {
                    CreateDatabase(source);

                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// This could take a while to complete
        /// </summary>
        private void CreateDatabase(string dataSource)
        {
            Utils45.LogFunctionCall(this);

            // select directory
            string databaseDirectory = Utils.FolderBrowserDialog(this, WELRORA.CondorSigma.Resources.Select_a_directory_path_for_the_database_files);

            // The chosen path must be non-empty, must exist and must not be a drive root. For
            // example, "C:\" has no parent and is rejected, while "C:\Data" has parent "C:\" and
            // is accepted.
            if (string.IsNullOrEmpty(databaseDirectory))
            {
                throw new DatabaseCreationException("The database path is not selected. The database can not be created");
            }
            if (!Directory.Exists(databaseDirectory))
            {
                throw new DatabaseCreationException(String.Format("The directory '{0}' does not exists", databaseDirectory));
            }
            DirectoryInfo dir = new DirectoryInfo(databaseDirectory);
            if (dir.Parent == null)
            {
                throw new DatabaseCreationException("The database path can not be a root directory. Make sure to select a subdirectory or create a new directory and select this");
            }

            // The using block disposes the token source once the wait window's action has
            // returned.
            using (CancellationTokenSource cancel = new CancellationTokenSource())
            {
                WELRORA.UtilsManaged.WindowModalPleaseWait abortableWait = new WELRORA.UtilsManaged.WindowModalPleaseWait(this, "Please wait while the database is being created", cancel);

                bool dbCreationResult = false;

                // dbCreationResult is captured by the lambda and read after doAction returns. It
                // stays false unless CreateDatabase reports success.
                abortableWait.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Create database");

                    try
                    {
                        // Exceptions are handled and also reported as a DatabaseCreationException
                        // wrapping the cause. The result then stays false and no restart happens.
                        dbCreationResult = _repository.CreateDatabase(databaseDirectory, dataSource, new CancellationToken());
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                        WELRORA.UtilsManaged.Utils.ReportError(new DatabaseCreationException("The database could not be created", ex));
                    }
                }
                );

                // The application is ended only after a successful creation, so the new database
                // connection is picked up on the next start.
                if (dbCreationResult)
                {
                    //If successfull restart software
                    RestartApplication();
                }
            }
        }

        /// <summary>
        /// Update database button event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonUpdateDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                UpdateCurrentDatabase();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// This could take a while to complete
        /// </summary>
        private void UpdateCurrentDatabase()
        {
            Utils45.LogFunctionCall(this);

            // Unlike CreateDatabase, this wait window is created without a cancellation source.
            WELRORA.UtilsManaged.WindowModalPleaseWait abortableWait = new WELRORA.UtilsManaged.WindowModalPleaseWait(this, "Please wait while the database is being updated");

            abortableWait.doAction(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Update database");

                    try
                    {
                        Utils.ReportProgress("Updating the database...");
                        //No confirmation since they already pressed the button to do this
                        _repository.UpdateDatabase(true);

                        // Update the UI with the result
                        this.QueueInvoke(delegate
                        {
                            try
                            {
                                RefreshOverView();
                                SetDatabaseButtons();
                            }
                            catch (Exception ex)
                            {
                                Utils.HandleException(ex, false);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
            );
        }

        /// <summary>
        /// Populate database button handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPopulateDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                PopulateCurrentDatabase();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void PopulateCurrentDatabase()
        {
            Utils45.LogFunctionCall(this);

            WELRORA.UtilsManaged.WindowModalPleaseWait abortableWait = new WELRORA.UtilsManaged.WindowModalPleaseWait(this, "Please wait while the database is being populated");

            abortableWait.doAction(() =>
            {
                Utils45.LogStartBackgroundTask(this, "Populate database");

                try
                {
                    //Populate tables with Sample data
                    var methods = ExampleData.GenerateSampleMethods(MethodTypesList);

                    // The repository receives the tester, the generated methods and the
                    // result-code image directory. Any failure skips the UI refresh below and is
                    // handled by the outer catch.
                    _repository.PopulateDatabase(Tester, methods, MachineParameters.ResultcodeImagesDir);

                    // Update the UI with the result
                    this.QueueInvoke(delegate
                    {
                        try
                        {
                            RefreshOverView();
                            SetDatabaseButtons();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    });

                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
            );
        }

        /// <summary>
        /// Delete the database
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDeleteDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // The prompt defaults to No, so only an explicit Yes deletes anything.
                if (MessageBoxResult.Yes == WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(this, "The database will be deleted. All measurement data, method data and user data will be gone. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    // Order matters: first the database is deleted, then the directories tied to
                    // it are cleaned, then the operator is told, then the window closes. An
                    // exception at any step skips the remaining steps.
                    _repository.DeleteDatabase();
                    MachineParameters.CleanDirectoriesAssociatedWithDatabase();
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(this, "Database deleted. Application will shut down.");
                    Close();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Handle the event to allow the user to edit the connection string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDatabaseConnectionSettings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                EditConnectionString();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void buttonResetDatabaseConnection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                ResetConnectionString();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Function to reset the connection to the default SQL Express database
        /// </summary>
        private void ResetConnectionString()
        {

            // The default target is the local SQLEXPRESS instance with catalog SPCDatabase,
            // integrated security and multiple active result sets. This gives "Data
            // Source=.\SQLEXPRESS;Initial Catalog=SPCDatabase;Integrated
            // Security=True;MultipleActiveResultSets=True" before the entity wrapping.
            var targetSqlConnectionStringBuilder = new SqlConnectionStringBuilder();
            targetSqlConnectionStringBuilder.DataSource = @".\SQLEXPRESS";
            targetSqlConnectionStringBuilder.InitialCatalog = "SPCDatabase";
            targetSqlConnectionStringBuilder.IntegratedSecurity = true;
            targetSqlConnectionStringBuilder.MultipleActiveResultSets = true;

            // update config file in condorSigma.exe directory
            var exeConfiguration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            // OpenExeConfiguration with ConfigurationUserLevel.None opens the running executable's
            // own config file.
            var connectionStringsSection = (ConnectionStringsSection)exeConfiguration.GetSection("connectionStrings");
            // The SPCDatabaseEntities entry must already exist. The indexer returns null for a
            // missing name, and the assignment would then throw into the caller's catch.
            connectionStringsSection.ConnectionStrings["SPCDatabaseEntities"].ConnectionString = targetSqlConnectionStringBuilder.ToString().ToEntityConnectionString();
            // Save writes the file to disk, and RefreshSection makes the next ConfigurationManager
            // read take the new value from the file instead of the cached one.
            exeConfiguration.Save();
            // reload connection strings
            System.Configuration.ConfigurationManager.RefreshSection("connectionStrings");

            // The new connection string is written before the process ends, so the next start uses
            // it.
            RestartApplication();
        }

        #endregion Database Management




        #region System Tasks


        /// <summary>
        /// Backup files needed to start up the system to a target directory.
        /// </summary>
        /// <remarks>
        /// There is a convention that the backup-directory always use the following backupDirtory : "WELRORA backup yyyymmdd" 
        /// </remarks>
        private async void BtnConfigurationBackupComplete_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // Exceptions from Backup come back through the await. They are handled and also
                // reported as a BackupSystem error.
                await Backup(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                WELRORA.UtilsManaged.Utils.ReportError(new CondorSigmaException("Backing-up system files failed", ApplicationErrors.BackupSystem, ex));
            }
        }

        /// <summary>
        /// Same flow as the complete backup, but Backup receives false so the database is left out.
        /// </summary>
        private async void miConfigurationBackupWithoutDatabase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.Backup(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                WELRORA.UtilsManaged.Utils.ReportError(new CondorSigmaException("Backing-up system files failed", ApplicationErrors.BackupSystem, ex));
            }

        }

        private async Task Backup(bool includeDatabase)
        {
            string directory;
            // The WinForms folder dialog is disposed by the using block. If the dialog is
            // cancelled, nothing is backed up.
            using (System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The last backup directory is preselected only when it still exists on disk.
                if (Directory.Exists(Properties.Settings.Default.LastBackupDirectory))
                {
                    fd.SelectedPath = Properties.Settings.Default.LastBackupDirectory;
                }

                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    directory = fd.SelectedPath;
                    // The chosen folder is stored in the settings before the backup runs, so it is
                    // kept even if the backup fails.
                    Properties.Settings.Default.LastBackupDirectory = fd.SelectedPath;
                    // Each backup goes into its own subfolder below the choice. For example,
                    // picking "D:\Backups" gives "D:\Backups\WELRORA backup " followed by the
                    // formatted current time.
                    directory = System.IO.Path.Combine(directory, String.Format("WELRORA backup {0}", Utils.FormatDateTimeForFileName(DateTime.Now)));


                    // The copy runs on the thread pool so the UI stays responsive. An exception in
                    // MkSystemBackup surfaces at the await and reaches the click handler's catch.
                    await Task.Run(() =>
                    {
                        Utils45.LogStartBackgroundTask(null, "Backup");
                        MkSystemBackup(directory, includeDatabase);
                        Utils.ReportProgress(string.Format("Backed-up system files to '{0}'", directory));
                    });
                }
            }
        }

        /// <summary>
        /// Restore past files related to system configuration.
        /// </summary>
        private void BtnCompleteConfigurationRestore_Click (object sender, RoutedEventArgs e)
        {
            string directory;
            Utils45.OperatorLogSend(this);            try
            {
                using (System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The restore dialog starts from the same remembered directory that backups
                    // use.
                    if (Directory.Exists(Properties.Settings.Default.LastBackupDirectory))
                    {
                        fd.SelectedPath = Properties.Settings.Default.LastBackupDirectory;
                    }

                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        directory = fd.SelectedPath;
                        Properties.Settings.Default.LastBackupDirectory = fd.SelectedPath;

                        // Unlike the backup, the restore runs inside a modal wait window rather
                        // than Task.Run.
                        WELRORA.UtilsManaged.WindowModalPleaseWait abortableWait = new WELRORA.UtilsManaged.WindowModalPleaseWait(this, "Restoring");

                        abortableWait.doAction(() =>
                        {
                            try
                            {
                                // A restore failure is reported as a RestoreSystem error naming
                                // the directory, and is not passed to HandleException.
                                RestoreFromSystemBackup(directory);

                            }
                            catch (Exception ex)
                            {
                                WELRORA.UtilsManaged.Utils.ReportError(new CondorSigmaException(string.Format("Restore system files from '{0}' failed", directory), ApplicationErrors.RestoreSystem, ex));
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Generate a report of all the configuration of all configurable components within the 
        /// System (software and hardware).
        /// </summary>
        private async void BtnReportConfiguration_Click (object sender, RoutedEventArgs e)
        {
            Utils45.GetNameOfCallingFunction("BtnReportConfiguration_Click");
            Utils45.OperatorLogSend(this);            try
            {
                //Allow opening in your browser without closing Condor Sigma.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(null, "BtnReportConfiguration_Click");
                    string tempFilePath = WELRORA.UtilsManaged.Utils.GetTempFileName(".html");
                    WELRORA.UtilsManaged.Utils.ReportProgress("Generating '" + tempFilePath + "'");
                    GenerateReportFile(tempFilePath);
                    WELRORA.UtilsManaged.Utils.ClearReportProgress();
                    WELRORA.UtilsManaged.Utils.LaunchByExtension(tempFilePath, false); // launch using browser, or other default program.

                });
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }

        }

        private void BtnMaintenanceTasks_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // The cleanup window receives the current configuration and tester and is shown
                // modally.
                WELRORA.CondorSigma.WindowCleanup cleanupWindow =
                    new WELRORA.CondorSigma.WindowCleanup(this, MachineParameters.Config, Tester);
                cleanupWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        #endregion System Tasks

        private void BtnEditStacklightColors_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // use deep copying to create a configuration which can be edited without editing the original copy.
                var semiE10ToStacklightStateMapper = MachineParameters.Config.SemiE10ToStacklightStateMapper.Clone() as ISemiE10ToStacklightStateMapper;

                // Especially for use with the EditStatecolorsResourcesTest.xaml - see the styling there.
                var viewModel = semiE10ToStacklightStateMapper.ViewModel;
                

                // The result is only committed when the window returns true, which means OK.
                bool? resultFromEditWindow = _dialogService.GetSimpleWindowOkCancel("Edit visibility of system states", Application.Current.Resources,viewModel);
              
                if (resultFromEditWindow == true)
                {
                    // Commits by cloning the edited copy together with its view model and storing
                    // it in the configuration.
                    MachineParameters.Config.SemiE10ToStacklightStateMapper = (semiE10ToStacklightStateMapper as SemiE10ToStacklightStateMapper).Clone(viewModel) as SemiE10ToStacklightStateMapper;

                    // A local variable is needed because a property cannot be passed by ref.
                    ISemiE10ToStacklightStateMapper semiE10ToStacklightStateMapper1 = MachineParameters.Config.SemiE10ToStacklightStateMapper;
                    // A new SystemStateManager is built from the stacklight, the new mapper and
                    // the dialog service. It is then injected into the Tester so state changes use
                    // the new colours. The ref parameters let the callee reassign these fields.
                    systemStateManager = new SystemStateManager(ref stackLight, ref semiE10ToStacklightStateMapper1, ref _dialogService);
                    Tester.Inject(ref systemStateManager);
                    
                }
                
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void MiViewLogFile_Click (object sender, RoutedEventArgs e)
        {
            // Same log viewer as the command-based View logfile handler.
            Utils45.OperatorLogSend(this);            WELRORA.UtilsManaged.Utils.ViewLogfile();
        }

        private void MiViewAllLogFiles_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            WELRORA.UtilsManaged.Utils.ViewAllLogfiles();
        }

        private void MiStartNewLogFile_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // Starts a new log file; any failure is handled below.
                WELRORA.UtilsManaged.Utils.StartNewLogfile();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void BtnRefresh_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // Rebuilds the overview on demand.
                RefreshOverView();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void MiTestAutomationExport_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);        }

        private void MiViewMessages_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                ShowMessagesWindow();
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void ButtonImageProcessingEditor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // Nothing happens when no WireDetect component is available.
                if (WireDetect != null)
                {

                    // When _tester is null, the list is null and the editor opens without camera
                    // views.
                    IEnumerable<StageCameraPair> cameraStagePositionList = _tester?.GetAllCamerasUsedForComputerVision();

                    var cameraControls = new ObservableCollection<UserControl>();
                    if(cameraStagePositionList != null)
                    {
                        foreach (StageCameraPair cameraStagePosition in cameraStagePositionList)
                        {
                            // One camera control is added for each stage position used for
                            // computer vision.
                            cameraControls.Add(_tester.GetCameraControl(cameraStagePosition.StagePosition));
                        }
                    }



                    // The editor may be null, in which case no window is shown.
                    UIElement imageProcessEditor = WireDetect.GetImageProcessEditorControl(null, cameraControls, _tester as IGetStagePosition); // Pass in camera views from real system.
                    if (imageProcessEditor != null)
                    {
                        // The editor's starting image is halcon.png in the configured HalconDir.
                        WireDetect.SetImage(imageProcessEditor, System.IO.Path.Combine(MachineParameters.HalconDir, "halcon.png"));

                        WindowResizableWithClose window = new WindowResizableWithClose(imageProcessEditor);
                        window.Title = WireDetect.ImageEditorTitle;
                        window.Owner = this;
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                WELRORA.UtilsManaged.Utils.HandleException(ex, false);
            }
        }

        private void BtnShowWaferMap_Click (object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                IList<IWaferMapFormat> WaferMapFormatTypesList = this.WaferMapFormatTypesList; // should hold production settings.

                // The measurement provider is null when the test screen's content is not an
                // IMeasurementsCurrentSampleProvider. The window shares this window's style and
                // owner.
                var waferMapWindow = new WindowWaferMap(_tester, placeHolderTestScreen.Content as IMeasurementsCurrentSampleProvider, WaferMapFormatTypesList, MachineParameters, this, this.reportGenerator) { Owner = this, Style = this.Style };
                // The Closed handler clears WaperMapWindowOpen again, with its own catch because
                // it runs outside this method's try.
                waferMapWindow.Closed += (object s, EventArgs eventArgs) =>
                {
                    try
                    {
                        WaperMapWindowOpen = false;
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                };
                waferMapWindow.Show();
                // Show is not modal, so the flag is set right after the window appears and stays
                // true until it closes.
                WaperMapWindowOpen = true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Shows the controls to move to positions relative to the reference point.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MiMoveToPositionsRelativeToReferencePoint_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);            try
            {
                // The current software authorisations decide what the returned control offers. A
                // null result shows nothing.
                UIElement userControlMoveToRelativePositions = _tester.GetUserControllMoveToRelativePositions(softwareAuthorisations);

                if (userControlMoveToRelativePositions != null)
                {
                    Window windowResizableWithClose = WELRORA.UtilsManaged.Utils.GetSimpleWindowClose("Move to positions relative to reference point", userControlMoveToRelativePositions, this);
                    // Shown non-modally, so the operator can keep using the main window while
                    // moving.
                    windowResizableWithClose.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion Menu handling

        #region Backup and restore

        /// <summary>
        /// Let the user backup the database.
        /// </summary>
        private void BtnBackupDatabase_Click (object sender, RoutedEventArgs e)
        {

            // show the folder dialog.

            Utils45.OperatorLogSend(this);            using (System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Unlike the system backup, no previous directory is preselected here.
                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // display the wait window
                    WELRORA.UtilsManaged.WindowModalPleaseWait abortableWait = new WELRORA.UtilsManaged.WindowModalPleaseWait(this, "Backing up database");

                    abortableWait.doAction(() =>
                    {
                        WELRORA.UtilsManaged.Utils.ReportProgress("Backing up the database to '" + fd.SelectedPath + "' ...");

                        try
                        {    // perform the backup
                            // A backup failure is handled inside the wait action, so the success
                            // message is only reported when BackupDatabase returns normally.
                            BackupDatabase(fd.SelectedPath);
                            WELRORA.UtilsManaged.Utils.ReportProgress("The database has been backed up to '" + fd.SelectedPath + "'");
                        }
                        catch (Exception ex)
                        {
                            WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                        }

                    }
                );
                }
            }
        }

        #endregion Backup and restore
    }
}
