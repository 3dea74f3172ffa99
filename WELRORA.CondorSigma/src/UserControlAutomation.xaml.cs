/*
 * Shows the automation records from a data repository in a grid and lets the operator insert,
 * edit, run, delete, import and export them, and also start one from a scanned barcode. When the
 * control loads, LoadAutomations wraps the repository's list in a BindingList inside a
 * DataGridCollectionViewSource. Insert, import and delete change both the repository and that
 * BindingList, so the grid updates without a reload. Editor and run windows open without blocking;
 * CheckOnAutomationEditOrRun sets the shared flag _automationeditoractive while one is open, and
 * the run paths check that flag before opening another window. Selecting or running an automation
 * reports the recipe and its method parameters to an optional remote host. If that report fails,
 * the error is handled and the local action still goes ahead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.CondorSigma.Converters;
using WELRORA.CondorSigma.Database;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.Views;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlAutomation.xaml
    /// </summary>
    public partial class UserControlAutomation
        : UserControl
        , IUserControlWithAuthorisations
        , INotifyPropertyChanged
        , IContainsBarcode
    {

        /// <summary>
        /// Controls whether LoadAutomations, UnloadAutomations, RequestBarcode and both
        /// LoadEditWindow overloads log their call; the insert, delete and button handlers log
        /// without checking it.
        /// </summary>
        private static readonly TraceSwitch logAutomation = new TraceSwitch("logAutomation", "");

        /// <summary>
        /// Static, so every instance of this control shares it. It is true from the moment an
        /// editor or run window opens until that window's Closed event fires. Only
        /// FireOnAutomationEditOrRun writes it.
        /// </summary>
        private static bool _automationeditoractive;

        /// <summary>
        /// Comes from the Context singleton in the parameterised constructor. It supplies the
        /// current user, the tester filter setting, the automation directory and the recipe lookup
        /// service. With the parameterless constructor it stays null.
        /// </summary>
        private readonly MachineParameters machineParameters;
        /// <summary>
        /// Null when the parameterless constructor was used; LoadAutomations then leaves the grid
        /// empty.
        /// </summary>
        private readonly IDataRepository repository;
        /// <summary>
        /// Replaced on every load and unload. Insert, import and delete reach the grid's list by
        /// casting Source to a BindingList; when that cast gives null (after an unload, or when
        /// nothing was loaded), they skip the list update.
        /// </summary>
        private Xceed.Wpf.DataGrid.DataGridCollectionViewSource _dvs_automations;
        /// <summary>
        /// Optional; every remote report is guarded by a null check, so a null host turns those
        /// reports off.
        /// </summary>
        private readonly IRemoteHost remoteHost;

        /// <summary>
        /// Passed on to every editor window this control opens.
        /// </summary>
        private Window mainWindowInstance;
        private ITester _tester;
        private IUserRightsEvaluator _userRightsEvaluator;
        private string _barCode;

        /// <summary>
        /// Occurs when an app is edited or run.
        /// </summary>
        public event EventHandler<bool> OnAutomationEditOrRun;

        /// <summary>
        /// Stores the flag before raising the event, so a handler that reads run or edit state sees
        /// the new value. It is called with true when a window opens and with false from that
        /// window's Closed handler.
        /// </summary>
        private void FireOnAutomationEditOrRun(bool value)
        {
            _automationeditoractive = value;

            OnAutomationEditOrRun?.Invoke(this, value);
        }

        /// <summary>
        /// Raises PropertyChanged only when the reference changes. The setter is private and is
        /// only called from the constructor.
        /// </summary>
        public ITester Tester
        {
            get { return _tester; }
            private set
            {
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged("Tester");
                }
            }
        }

        /// <summary>
        /// Passed on to editor windows and to run preparation; like Tester, it raises a
        /// notification only when the reference changes.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }

        /// <summary>
        /// Set by the barcode-run button before the lookup starts. Because the property is public,
        /// it is the barcode this control exposes through IContainsBarcode.
        /// </summary>
        public string Barcode
        {
            get { return _barCode; }
            set
            {
                if (_barCode != value)
                {
                    _barCode = value;
                    OnPropertyChanged("Barcode");
                }
            }
        }

        /// <summary>
        /// Three filter pairs: the current script extension, the legacy extension, and all files.
        /// The same string is used by the save and open dialogs, so both preselect the first entry.
        /// </summary>
        readonly string fileDialogFilter = $"Automation script (*{AutomationHelper.extensionAutomationScript})|*{AutomationHelper.extensionAutomationScript}"
                      + $"|Old automation script (*{AutomationHelper.extensionAutomationScriptLegacy})|*{AutomationHelper.extensionAutomationScriptLegacy}"
                      + "|All files (*.*)|*.*";

        /// <summary>
        /// Its RemoteHostParameters are filled during a barcode run only when a recipe lookup
        /// service is configured; otherwise they keep whatever value was set before.
        /// </summary>
        private IAutomationModelServices _automationModelServices = new AutomationModelServicesForDatabase();

        /// <summary>
        /// Only builds the XAML tree. The readonly services stay null, so loading shows nothing and
        /// most actions end up in the exception handlers.
        /// </summary>
        public UserControlAutomation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so that InitializeComponent creates the named elements, such as
        /// ButtonAutomationTesters, before they are used. The cast of the context's parameters
        /// throws if they are not a MachineParameters instance.
        /// </summary>
        public UserControlAutomation(ITester tester
            , IUserRightsEvaluator userRightsEvaluator
            , IRemoteHost remoteHost
            , Window mainWindow)
            : this()
        {
            UserRightsEvaluator = userRightsEvaluator;

            Tester = tester;
            this.remoteHost = remoteHost;
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();

            // Gives the testers button the machine parameters as its data context, so its XAML
            // bindings resolve against them.
            ButtonAutomationTesters.DataContext = machineParameters;

            this.mainWindowInstance = mainWindow;
        }

        /// <summary>
        /// Fills the grid first and then applies the authorisations stored for this control's Name.
        /// Any exception goes to the common handler so loading does not crash the screen. When no
        /// authorisations exist, the buttons keep their XAML state.
        /// </summary>
        private void UserControlAutomation_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadAutomations();
                var softwareAuthorisations = MainWindow.softwareAuthorisations;
                if (softwareAuthorisations != null)
                {
                    SetUIElementsWithAuthorisations(softwareAuthorisations.GetUserControlAuthorisations(Name));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Empties the grid whenever the control is unloaded; the next Loaded event queries the
        /// repository again.
        /// </summary>
        private void UserControlAutomation_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                UnloadAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the grid from the repository. A user below Engineer, or no user at all, sees
        /// only this tester's automations when FilterOnTester is on; Engineer and above always see
        /// all of them. Each call creates a new view source, which drops the current selection and
        /// any rows added since the last load.
        /// </summary>
        private void LoadAutomations()
        {
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                _dvs_automations = new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
                // The grid is detached first, so it shows nothing rather than an old view if the
                // query below throws.
                dbAutomations.ItemsSource = null;

                if (repository != null)
                {
                    User user = machineParameters.CurrentUser;
                    // The setting number is resolved from the serial number and applied only when
                    // filtering is on and a number was found. In any other case TesterSettingNr
                    // keeps its previous value.
                    var optionalTesterSettingNr = repository.TryGetTesterSettingNrFromSerialNr(_tester.SerialNumber);
                    if (machineParameters.FilterOnTester)
                        if (optionalTesterSettingNr.HasValue)
                            AutomationIncludedForTesterVisibility.TesterSettingNr = optionalTesterSettingNr.Value;
                    List<WELRORA.SPCDatabase.MACR_Automations> automations = null;
                    // IF ADMIN THEN SHOW ALL AUTOMATIONS
                    if (user == null || user.OperatorLevel < User.OperatorLevels.Engineer)
                    {
                        if (machineParameters.FilterOnTester)
                        {
                            automations = repository.GetAllAutomations(_tester?.SerialNumber);
                        }
                        else
                        {
                            automations = repository.GetAllAutomations();
                        }
                    }
                    else
                    {
                        automations = repository.GetAllAutomations();
                    }
                    // A null result leaves ItemsSource null, so the grid stays empty and no error
                    // is shown.
                    if (automations != null)
                    {
                        // Wrapping the list in a BindingList means later Add and Remove calls on
                        // it notify the grid directly.
                        BindingList<MACR_Automations> lstMacrAutomations = new BindingList<WELRORA.SPCDatabase.MACR_Automations>(automations);
                        if (lstMacrAutomations != null)
                        {
                            // Column auto-filters are combined with AND, so a row is shown only if
                            // it passes every active column filter.
                            _dvs_automations.AutoFilterMode = Xceed.Wpf.DataGrid.AutoFilterMode.And;
                            _dvs_automations.Source = lstMacrAutomations;
                            dbAutomations.ItemsSource = _dvs_automations.View;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Detaches the grid and swaps in an empty view source. Source is then null, so insert,
        /// import and delete skip their list updates until LoadAutomations runs again.
        /// </summary>
        private void UnloadAutomations()
        {
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                _dvs_automations = new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
                dbAutomations.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The repository creates the record first. Only if the grid's list is available is the
        /// record added to it and the editor opened; otherwise the record exists in the repository
        /// but appears only after a refresh.
        /// </summary>
        private void InsertAutomation()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                MACR_Automations automation = repository.InsertAutomation();
                BindingList<MACR_Automations> lstMacrAutomations = _dvs_automations.Source as BindingList<WELRORA.SPCDatabase.MACR_Automations>;
                if (lstMacrAutomations != null)
                {
                    //the automation needs to be visible
                    lstMacrAutomations.Add(automation);
                    LoadEditWindow(automation);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// A modal dialog gathers the pull or shear choice and four heights. Only when the dialog
        /// returns true is a record inserted and opened in the editor pre-filled with those values.
        /// Cancelling creates nothing.
        /// </summary>
        private void InsertEasyAutomation()
        {
            Utils45.LogFunctionCall(this);
            try
            {
                ViewModelInsertEasyAutomation viewModelInsertEasyAutomation = new ViewModelInsertEasyAutomation(Tester);
                ViewWindowInsertEasyAutomation dialog = new ViewWindowInsertEasyAutomation(viewModelInsertEasyAutomation, Tester)
                {
                    Owner = Window.GetWindow(this)
                };
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    MACR_Automations automation = repository.InsertAutomation();
                    BindingList<MACR_Automations> lstMacrAutomations = _dvs_automations.Source as BindingList<WELRORA.SPCDatabase.MACR_Automations>;
                    if (lstMacrAutomations != null)
                    {
                        //the automation needs to be visible
                        lstMacrAutomations.Add(automation);
                        LoadEditWindow(automation,
                            viewModelInsertEasyAutomation.Pull,
                            viewModelInsertEasyAutomation.LowerLimit,
                            viewModelInsertEasyAutomation.SafeHeight,
                            viewModelInsertEasyAutomation.AlignmentHeight,
                            viewModelInsertEasyAutomation.SampleHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the editor for the selected row, and does nothing when no row is selected. The
        /// remote report has its own try block so that a remote failure does not stop the editor
        /// from opening.
        /// </summary>
        private void SelectAutomation()
        {
            try
            {
                MACR_Automations selectedAutomation = dbAutomations.SelectedItem as WELRORA.SPCDatabase.MACR_Automations;
                if (selectedAutomation != null)
                {
                    Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("SelectAutomation"), selectedAutomation.MACR_AutomationName));
                    try
                    {
                        ReportSelectedRecipeAndMethodParameters(selectedAutomation);
                    }
                    catch (Exception ex2)
                    {
                        Utils.HandleException(ex2);
                        // continue without remote functions.
                    }
                    LoadEditWindow(selectedAutomation);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reports the recipe name first and then the parameters of each method that implements
        /// IMethodExport; other methods are skipped. Without a remote host the repository is not
        /// queried at all.
        /// </summary>
        private void ReportSelectedRecipeAndMethodParameters(MACR_Automations selectedAutomation)
        {
            if (remoteHost != null)
            {
                remoteHost.ReportSelectedRecipe(selectedAutomation.MACR_AutomationName);
                List<IMethod> methods = repository.GetAllMethodsOfAutomation(selectedAutomation);
                if (methods != null)
                {
                    foreach (var method in methods)
                    {
                        var mx = method as IMethodExport;
                        if (mx != null)
                        {
                            remoteHost.ReportMethodParameters(mx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides between focusing, warning and opening a window. If the flag is clear, the run
        /// window opens. If a run window for the same automation number is open, it only gets
        /// focus. If a different one is open, the operator is warned and it still gets focus. If
        /// the flag is set but no run window exists, an editor must be open, and the method throws
        /// to the expected-exception catch below.
        /// </summary>
        private void RunAutomation()
        {
            try
            {
                /* select the automation */
                MACR_Automations automation = dbAutomations.SelectedItem as WELRORA.SPCDatabase.MACR_Automations;
                if (automation != null)
                {
                    /* run the automation - first check if a run or edit window is open or not */
                    if (_automationeditoractive)
                    {
                        /* check if a run window is active */
                        if (ServicesToRunAutomation.RunWindowActive())
                        {
                            /* check if the running automation is the one to run from the point of view of the operator
                             * if so just give focus to the run window
                             */
                            if (ServicesToRunAutomation.RunWindowActiveForAutomationNr(automation.MACR_AutomationNr))
                            {
                                /* give the run window Focus */
                                ServicesToRunAutomation.ShowRunWindow(Window.GetWindow(this));
                            }
                            else
                            {
                                /* still warn the operator that another automation is running */
                                Utils.MessageBoxImpl.MessageBoxShow(
                                    Window.GetWindow(this),
                                    CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessage,
                                    CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessageTitle,
                                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);

                                /* give the run window Focus */
                                ServicesToRunAutomation.ShowRunWindow(Window.GetWindow(this));
                            }
                        }
                        else /* edit window is existing */
                        {
                            // Thrown only to reach the matching catch, which reports it through
                            // HandleExpectedException instead of the general handler.
                            throw new AutomationModel.AutomationEditOrRunWindowOpenException("Automation editor already open", AutomationModel.AutomationApplicationErrors.AutomationEditOrRunWindowOpen);
                        }
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("{0}(), selected automation = '{1}'", Utils45.GetNameOfCallingFunction("RunAutomation"), automation.MACR_AutomationName));
                        try
                        {
                            ReportSelectedRecipeAndMethodParameters(automation);
                        }
                        catch (Exception ex2)
                        {
                            Utils.HandleException(ex2);
                            // continue without remote functions.
                        }
                        LoadRunAutomationWindow(automation);
                    }
                }
            }
            catch (AutomationModel.AutomationEditOrRunWindowOpenException ex)
            {
                Utils.HandleExpectedException(ex, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The automation must be prepared in ServicesToRunAutomation before ShowRunWindow, which
        /// displays what was prepared. CheckOnAutomationEditOrRun then sets the shared flag and
        /// clears it when the returned window closes.
        /// </summary>
        private void LoadRunAutomationWindow(MACR_Automations automation)
        {
            ServicesToRunAutomation.PrepareCurrentAutomation(
                automation, null, _tester, machineParameters, _userRightsEvaluator, false);
            var runWindow = ServicesToRunAutomation.ShowRunWindow(Window.GetWindow(this));

            // checks on
            CheckOnAutomationEditOrRun(runWindow);
        }

        /// <summary>
        /// Reduces the barcode to its relevant piece through the repository and looks up
        /// automations by that piece and the tester serial. This method never returns null or an
        /// empty list: an empty piece or no match throws CannotFindAutomationRecipeException with a
        /// message built from the barcode and the piece.
        /// </summary>
        private List<MACR_Automations> GetAutomationsFromBarcode(string barcode, string testerSerialNr)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("GetAutomationsFromBarcode"), barcode));
            String relevantPieceOfBarcode = repository.GetRelevantPieceOfBarcode(barcode);

            if (!string.IsNullOrEmpty(relevantPieceOfBarcode))
            {
                if (repository.GetAllAutomationsWithBarcode(relevantPieceOfBarcode, testerSerialNr)?.Count > 0)
                {
                    return repository.GetAllAutomationsWithBarcode(relevantPieceOfBarcode, testerSerialNr);
                }
            }
            throw new
                CannotFindAutomationRecipeException(
                    string.Format(CondorSigma.Resources.Automation_F2_BarcodeEmpty,
                        barcode,
                        relevantPieceOfBarcode));
        }

        /// <summary>
        /// Lookup-service variant: the relevant piece is mapped to an automation name (no tester id
        /// is passed), and the repository returns every automation with that exact name. An empty
        /// piece or no match throws the same exception as the other overload.
        /// </summary>
        private List<MACR_Automations> GetAutomationsFromBarcode(string barcode,
            ILookupRecipeNameService barcodeToAutomationNameService)
        {
            Trace.WriteLine(string.Format("{0}('{1}')", Utils45.GetNameOfCallingFunction("GetAutomationsFromBarcode"), barcode));
            String relevantPieceOfBarcode = repository.GetRelevantPieceOfBarcode(barcode);
            if (!string.IsNullOrEmpty(relevantPieceOfBarcode))
            {
                string automationName = barcodeToAutomationNameService.LookupNameBySampleIdAndTesterId(relevantPieceOfBarcode, null);
                List<MACR_Automations> matchingAutomations =
                    repository.GetAllAutomationsWithAutomationName(automationName);
                if (matchingAutomations?.Count > 0)
                {
                    return matchingAutomations;
                }
            }
            throw new
                CannotFindAutomationRecipeException(
                    string.Format(CondorSigma.Resources.Automation_F2_BarcodeEmpty,
                        barcode,
                        relevantPieceOfBarcode));
        }

        /// <summary>
        ///  Reads a barcode and tries to execute an automation recipe with care to the bar code.
        /// </summary>
        /// <param name="barcode"> The barcode entered by the operator. </param>
        /// <param name="testerSerialNr"> The serial number of the tester. </param>
        private void RunAutomationFromBarcode(string barcode, string testerSerialNr)
        {
            // The lookup service in machineParameters decides which overload runs. When the
            // service exists, the remote-host form parameters are also set, with the barcode as
            // LotId, or "<lotId>" when the barcode is null. One match runs at once. Several
            // matches open a selection dialog, and cancelling it runs nothing and shows no
            // warning.
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(barcode = '{barcode}', testerSerialNr = '{testerSerialNr}')");
            string warning = null;
            try
            {
                var bl = machineParameters.LookupRecipeNameService;
                MACR_Automations automation = null;
                List<MACR_Automations> automations;
                if (bl != null)
                {
                    automations = GetAutomationsFromBarcode(barcode, bl);
                    _automationModelServices.RemoteHostParameters =
                        new RemoteHostParameters()
                        {
                            RemoteOnline = remoteHost,
                            FormName = bl.FormNameForLotIdWaferId,
                            FormKeyValuePairs =
                                new Dictionary<string, string>()
                                {
                                    {"LotId", barcode ?? "<lotId>"}
                                }
                        };
                }
                else
                {
                    automations = GetAutomationsFromBarcode(barcode, testerSerialNr);
                }

                if (automations != null)
                {
                    // Example: two automations share the name returned for the barcode, so the
                    // count is 2 and the operator has to choose one of them in the list dialog.
                    int nrAutomationsMatchingCriteria = automations.Count;
                    if (nrAutomationsMatchingCriteria == 1)
                    {
                        /* If exactly one automation and the barcode match then execute this automation. */
                        automation = automations.FirstOrDefault();
                    }
                    else if (nrAutomationsMatchingCriteria > 1)
                    {
                        /* ask the operator for the one automation to execute. */
                        WindowSelectAutomationFromList sl = new WindowSelectAutomationFromList(automations);
                        if (sl.ShowDialog() == true)
                        {
                            automation = sl.GetSelectedAutomation();
                        }
                    }
                    else
                    {
                        warning = $"No automation with barcode '{barcode}' available.";
                    }
                }

                if (automation != null)
                {
                    // The barcode is stored in the shared cache before the run window is prepared,
                    // so the running automation can read it. Selecting the row keeps the grid in
                    // step with what is running.
                    AutomationModel.CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation = barcode;
                    dbAutomations.SelectedItem = automation;
                    LoadRunAutomationWindow(automation);
                }
            }
            catch (CannotFindAutomationRecipeException ex)
            {
                Utils.HandleException(ex);
                warning = ex.Message;
            }
            finally
            {
                if (warning != null)
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), warning);
                }
            }
        }

        /// <summary>
        /// Open the input window for the barcode.
        /// </summary>
        /// <returns> Returns true if the user clicks ok, false if the user clicks cancel. </returns>
        private bool RequestBarcode(out string barcode)
        {
            // Stays null when the dialog is cancelled, so the caller must check the return value
            // before using it.
            barcode = null;
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            // The dialog is owned by the window that hosts this control, so it opens modally over
            // that window.
            WindowManualBarcodeScan msd = new WindowManualBarcodeScan(Window.GetWindow(this));

            if (msd.ShowDialog() == true)
            {
                barcode = msd.BarcodeScanned;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes every selected automation after one confirmation. The text reads as a
        /// single-item question for one selection, or is formatted with the count, for example 3,
        /// for more. The default button is No. If the grid's list cannot be obtained, nothing is
        /// deleted even after the user answers Yes.
        /// </summary>
        private void DeleteAutomations()
        {
            Utils45.LogFunctionCall(this);

            // this way - take a copy (!!) of all selected items before actually iterating them, because otherwise you get a Collection was modified: enumeration operation may not execute exceptions
            List<WELRORA.SPCDatabase.MACR_Automations> lstSignelSelectedAutomations = new List<MACR_Automations>();
            foreach (object o in dbAutomations.SelectedItems)
            {
                MACR_Automations automation = o as WELRORA.SPCDatabase.MACR_Automations;
                if (automation != null)
                {
                    lstSignelSelectedAutomations.Add(automation);
                }
            }

            int selectedItemsCount = lstSignelSelectedAutomations.Count;
            if (selectedItemsCount > 0)
            {
                string ask = "";
                if (selectedItemsCount == 1)
                {
                    ask = CondorSigma.Resources.Currently_selected_automation_will_be_deleted_Are_you_sure;
                }
                else if (selectedItemsCount > 1)
                {
                    ask = string.Format(CondorSigma.Resources.F1_All_selected_automations_will_be_deleted_Are_you_sure, selectedItemsCount);
                }

                if (Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), ask, CondorSigma.Resources.Title_delete_automation, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    BindingList<MACR_Automations> lstMacrAutomations = _dvs_automations.Source as BindingList<MACR_Automations>;
                    if (lstMacrAutomations != null)
                    {
                        foreach (WELRORA.SPCDatabase.MACR_Automations automation in lstSignelSelectedAutomations)
                        {
                            // Only the item that is also the grid's current SelectedItem triggers
                            // UnselectRecipe on the remote host. A failure there is handled and
                            // the deletion continues.
                            if (automation == this.dbAutomations.SelectedItem)
                            {
                                // if the currently selected automation the one that will be deleted, then unselect the currently selected recipe
                                // in order that no recipes are selected when the recipe is deleted
                                try
                                {
                                    remoteHost?.UnselectRecipe();
                                }
                                catch (Exception ex2)
                                {
                                    Utils.HandleException(ex2);
                                    // continue without remote functions.
                                }
                            }

                            // The repository is changed first. If it throws, the item stays in the
                            // grid, the remaining items are skipped, and the exception reaches the
                            // button's handler. The deletion is reported to the remote host after
                            // the item leaves the list, using the name still held on the object.
                            repository.DeleteAutomation(automation);
                            lstMacrAutomations.Remove(automation);
                            remoteHost?.ReportRecipeDeleted(automation.MACR_AutomationName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the shared flag at once and clears it when this window closes. Each window opened
        /// here adds its own Closed handler, so closing any of them clears the flag.
        /// </summary>
        private void CheckOnAutomationEditOrRun(Window window)
        {
            FireOnAutomationEditOrRun(true);
            window.Closed += (sender, e) => FireOnAutomationEditOrRun(false);
        }

        /// <summary>
        /// Opens the editor without blocking, owned by the hosting window, with the flag set before
        /// Show. The duplicate-name warning comes after Show, so the editor is already open when
        /// the warning appears. An edit-or-run-open exception from any step here is reported as
        /// expected; anything else goes to the general handler.
        /// </summary>
        private void LoadEditWindow(MACR_Automations selectedAutomation)
        {
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                WindowAutomationEditor wnd = new WindowAutomationEditor(Tester, selectedAutomation, remoteHost, mainWindowInstance, this.UserRightsEvaluator);
                wnd.Owner = Window.GetWindow(this);

                /* checks on */
                CheckOnAutomationEditOrRun(wnd);

                wnd.Show();

                if (repository.CheckIfAutomationNameExistsMoreThenOnce(selectedAutomation))
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Automation name '" + selectedAutomation.MACR_AutomationName + "' already exists. This may create problems for automatic selection of automations. Please adjust the name");
                }
            }
            catch (AutomationModel.AutomationEditOrRunWindowOpenException ex)
            {
                Utils.HandleExpectedException(ex, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// The extra true argument and PrepareEasyAutomation are applied before Show, so the editor
        /// opens with the dialog's pull or shear choice and heights already set.
        /// </summary>
        private void LoadEditWindow(MACR_Automations selectedAutomation, bool pullMethod, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight)
        {
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                WindowAutomationEditor wnd = new WindowAutomationEditor(Tester, selectedAutomation, remoteHost, mainWindowInstance, this.UserRightsEvaluator, true);
                wnd.PrepareEasyAutomation(pullMethod, lowerLimit, safeHeight, alignmentHeight, sampleHeight);
                wnd.Owner = Window.GetWindow(this);

                /* checks on */
                CheckOnAutomationEditOrRun(wnd);
                wnd.Show();

                if (repository.CheckIfAutomationNameExistsMoreThenOnce(selectedAutomation))
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Automation name '" + selectedAutomation.MACR_AutomationName + "' already exists. This may create problems for automatic selection of automations. Please adjust the name");
                }

                // Checks only the first sample definition. If there is none, or it has no method
                // number, the warning names the missing default as "pull" when pullMethod is true
                // and as "shear" otherwise.
                MACR_SampleDefinitions macr_sampleDefinitions = selectedAutomation.MACR_SampleDefinitions.FirstOrDefault();
                if (macr_sampleDefinitions == null || macr_sampleDefinitions.MACR_MethodNr == null)
                {
                    Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), "Unable to find default " + (pullMethod ? "pull" : "shear") + " method to assign to sample definition.");
                }
            }
            catch (AutomationModel.AutomationEditOrRunWindowOpenException ex)
            {
                Utils.HandleExpectedException(ex, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #region IUserControlWithAuthorisations Members

        /// <summary>
        /// Passes the sender's bool to FireOnAutomationEditOrRun unchanged, updating the shared
        /// flag and raising OnAutomationEditOrRun.
        /// </summary>
        void View_OnAutomationEdit(object sender, bool e)
        {
            FireOnAutomationEditOrRun(e);
        }

        /// <summary>
        /// Registers the insert, delete, change, export and import buttons under this control's
        /// Name and the Automation resource label. Buttons that are not listed here are not
        /// affected by authorisations.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorisations()
        {
            return UIAuthorisation.AddFrameworkElements(new List<FrameworkElement> {
                    ButtonInsertAutomation
                    , ButtonDeleteAutomation
                    , ButtonChangeAutomation
                    , ButtonExportAutomation
                    , ButtonImportAutomation
                }, this.Name, CondorSigma.Resources.Automation);
        }

        /// <summary>
        /// Applies a stored authorisation list to the elements of this control; Loaded calls it
        /// after the grid is filled.
        /// </summary>
        internal void SetUIElementsWithAuthorisations(List<UIAuthorisation> uiAuthorisations)
        {
            UIAuthorisation.SetUIElementsWithAuthorisations(this, uiAuthorisations);
        }

        #endregion IUserControlWithAuthorisations Members

        // Create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property in this control passes its name explicitly; the CallerMemberName default
        /// applies only to calls that pass no argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A left double-click opens the editor only while the change button is visible and
        /// enabled, so double-clicking follows the same authorisation as that button.
        /// </summary>
        private void UserControlAutomation_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            MouseButton changedButton = e.ChangedButton;
            if (this.ButtonChangeAutomation.Visibility == Visibility.Visible
                && this.ButtonChangeAutomation.IsEnabled
                && changedButton == MouseButton.Left)
                SelectAutomation();
        }

        #region event dispatchers
        /// <summary>
        /// The insert, change and run handlers have no try block because the methods they call
        /// catch their own exceptions.
        /// </summary>
        private void BtnInsertAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            InsertAutomation();
        }

        /// <summary>
        /// Logs the operator action and opens the easy-insert dialog.
        /// </summary>
        private void BtnInsertEasyAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            InsertEasyAutomation();
        }

        private void BtnChangeAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            SelectAutomation();
        }

        private void BtnRunAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            RunAutomation();
        }

        /// <summary>
        /// DeleteAutomations has no catch of its own, so repository or remote failures end up here.
        /// </summary>
        private void BtnDeleteAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                DeleteAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// An async void handler: the await sits inside the try, so exceptions from the dialogs,
        /// the export, or a faulted background task are handled here instead of escaping to the
        /// dispatcher.
        /// </summary>
        private async void BtnExportAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await ExportAutomations(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// One selected row goes through a save-file dialog. Zero or several rows go through a
        /// folder dialog and are exported on a background task; with zero rows the folder is chosen
        /// but nothing is written. The optional .xml file holds the raw MACR_Automation bytes and
        /// is written next to the export.
        /// </summary>
        private async Task ExportAutomations(bool exportAutomationScriptAsXml, bool exportEmbeddedXmlInCData = false)
        {
            string initialDirectory = machineParameters.AutomationDir;
            if (dbAutomations.SelectedItems.Count == 1)
            {
                var singleSelectedItem = dbAutomations.SelectedItems[0];
                MACR_Automations automation = singleSelectedItem as MACR_Automations;
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = fileDialogFilter;
                sfd.InitialDirectory = initialDirectory;
                // The default file name is the automation name made valid for a file name; the
                // dialog starts in the configured automation directory.
                sfd.FileName = Utils.mkValidFileName(automation.MACR_AutomationName);

                if (sfd.ShowDialog() == true)
                {
                    string automationExportPath = sfd.FileName;
                    string comment =
                        $"WELRORA Automation exported d.d. {Utils.FormatDateTime(DateTime.Now)} from tester with S/N '{this.Tester.SerialNumber}'";
                    repository.ExportAutomation(automationExportPath, automation, comment, exportEmbeddedXmlInCData);
                    if (exportAutomationScriptAsXml)
                    {
                        // ChangeExtension swaps only the last extension, so "Recipe1" plus the
                        // script extension becomes "Recipe1.xml" in the same folder.
                        string fileNameForAutomationScriptAsXml = Path.ChangeExtension(automationExportPath, "xml");
                        Trace.WriteLine("Saving automation to '" + fileNameForAutomationScriptAsXml + "'");
                        File.WriteAllBytes(fileNameForAutomationScriptAsXml, automation.MACR_Automation);
                        Trace.WriteLine("Automation saved to '" + fileNameForAutomationScriptAsXml + "'");
                    }
                    // The success box is shown only after the export and the optional .xml file
                    // have been written without an exception.
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), $"Successfully exported automation script to '{automationExportPath}'", false);
                }
            }
            else
            {
                // Uses the Windows Forms folder picker, disposed by the using block. It starts in
                // the automation directory.
                using (System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog
                {
                    SelectedPath = initialDirectory
                })
                {
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The selection is copied on the UI thread because the background task
                        // below cannot safely read the WPF grid.
                        var selectedItems = new List<MACR_Automations>();
                        foreach (var item in dbAutomations.SelectedItems)
                        {
                            selectedItems.Add(item as MACR_Automations);
                        }

                        // Runs on the default thread-pool scheduler with the LongRunning hint, so
                        // the UI thread stays free while files are written. Awaiting the task
                        // keeps the caller's try block active for the whole export.
                        await Task.Factory
                            .StartNew(() =>
                                {
                                    Utils45.LogStartBackgroundTask();
                                    foreach (var singleSelectedItem in selectedItems)
                                    {
                                        try
                                        {
                                            string validFileName = Utils.mkValidFileName(singleSelectedItem.MACR_AutomationName);
                                            // Each item is exported under its plain name and then
                                            // moved to a name with its number, zero-padded to
                                            // three digits: number 7, "Bond Test" gives "007_Bond
                                            // Test" plus the script extension. An existing target
                                            // is deleted first because File.Move fails when the
                                            // destination exists.
                                            string automationExportPathWithAutomationNrButtonAutomationName = Path.Combine(fd.SelectedPath, validFileName) + AutomationHelper.extensionAutomationScript;
                                            string comment = $"WELRORA Automation exported d.d. {Utils.FormatDateTime(DateTime.Now)} from tester with S/N '{this.Tester.SerialNumber}'";
                                            repository.ExportAutomation(automationExportPathWithAutomationNrButtonAutomationName, singleSelectedItem, comment, false);
                                            string exportPath = Path.Combine(fd.SelectedPath, $"{singleSelectedItem.MACR_AutomationNr:D3}_{validFileName}")
                                                + AutomationHelper.extensionAutomationScript;
                                            File.Delete(exportPath);
                                            File.Move(automationExportPathWithAutomationNrButtonAutomationName, exportPath);
                                            if (exportAutomationScriptAsXml)
                                            {
                                                string fileNameForAutomationScriptAsXml = Path.ChangeExtension(exportPath, "xml");
                                                Trace.WriteLine("Saving automation to '" + fileNameForAutomationScriptAsXml + "'");
                                                File.WriteAllBytes(fileNameForAutomationScriptAsXml, singleSelectedItem.MACR_Automation);
                                                Trace.WriteLine("Automation saved to '" + fileNameForAutomationScriptAsXml + "'");
                                            }
                                            Utils.ReportProgress($"Successfully exported automation script to '{exportPath}'");
                                        }
                                        catch (ExportAutomationException exAutomation)
                                        {
                                            Utils.HandleException(exAutomation);
                                        }
                                    }
                                }, CancellationToken.None,
                                TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach,
                                TaskScheduler.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Plain import: no .xml override and no leadframe entry conversion.
        /// </summary>
        private void BtnImportAutomation_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ImportAutomations(false, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Imports each chosen file, naming the record after the file name without its extension;
        /// "C:\dir\Recipe A" plus the extension becomes "Recipe A". In .xml mode, a sibling .xml
        /// file, if present, replaces the script bytes and is saved at once. A failure on one file
        /// is handled and the rest still run. Imported records are added to the grid at the end.
        /// </summary>
        private void ImportAutomations(bool importAutomationScriptAsXml, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = fileDialogFilter;
            ofd.InitialDirectory = machineParameters.AutomationDir;

            ofd.Multiselect = true;

            if (ofd.ShowDialog() == true && ofd.FileNames != null)
            {
                List<MACR_Automations> importedAutomations = new List<MACR_Automations>();
                foreach (string complete_file_path in ofd.FileNames)
                {
                    try
                    {
                        string extractAutomationName = Path.GetFileNameWithoutExtension(complete_file_path);
                        MACR_Automations automation = repository.ImportAutomation(complete_file_path, convertLeadframeLoadEntryToSetUseLeadframeEntries, extractAutomationName);
                        if (importAutomationScriptAsXml)
                        {
                            string xmlFileName = Path.ChangeExtension(complete_file_path, ".xml");
                            if (File.Exists(xmlFileName))
                            {
                                Trace.WriteLine("Reading '" + xmlFileName + "'");
                                automation.MACR_Automation = File.ReadAllBytes(xmlFileName);
                                Trace.WriteLine("Read '" + xmlFileName + "'");
                                repository.SavePendingChanges();
                            }
                        }
                        if (automation != null)
                        {
                            Utils.ReportProgress($"Successfully imported automation script from '{complete_file_path}'");
                            importedAutomations.Add(automation);
                        }
                    }
                    catch (Exception exAutomation)
                    {
                        Utils.HandleException(exAutomation);
                    }
                }

                // The grid is updated only when its list is available; otherwise the imported
                // records appear after the next refresh.
                BindingList<MACR_Automations> lstMacrAutomations = _dvs_automations.Source as BindingList<MACR_Automations>;
                if (lstMacrAutomations != null)
                {
                    foreach (var automation in importedAutomations)
                    {
                        lstMacrAutomations.Add(automation);
                    }
                }
            }
        }

        /// <summary>
        /// Export that also writes the raw script bytes as a sibling .xml file.
        /// </summary>
        private async void BtnExportAutomationHumanReadable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await ExportAutomations(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Passes the CData flag to the repository export. Only the single-file branch forwards it;
        /// the folder branch always passes false.
        /// </summary>
        private async void BtnExportAutomationWithXmlInCData_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await ExportAutomations(false, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Import variant: uses a sibling .xml file's bytes, when present, as the script content.
        /// </summary>
        private void MiImportAutomationHumanReadable_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ImportAutomations(true, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Import variant: asks the repository to convert leadframe load entries while importing.
        /// </summary>
        private void MiImportAutomationConvertLeadframeLoadEntryToSetUseLeadframeEntries_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ImportAutomations(false, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Gives the barcode services the tester, the parameters and this control, which supplies
        /// the Barcode property, before showing the parser with data built from the parameters.
        /// </summary>
        private void ButtonBarcodeParser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                BarcodeServices.PrepareBarcodeServices(_tester, machineParameters, this);
                BarcodeServices.ShowBarcodeParser(
                    new AutomationBarcodeParserData(machineParameters)
                    , true
                    );
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reloads from the repository; the new view source drops the current selection and any
        /// column filter state held by the old view.
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                LoadAutomations();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Reads the excluded testers for the selected automations, lets the operator edit them,
        /// and on OK saves the set for every selected automation, commits, and reloads so the
        /// tester filter reflects the change. A null selection reports a progress message and
        /// stops.
        /// </summary>
        private void ButtonAutomationTesters_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var selectedItems = this.dbAutomations.SelectedItems;
                if (selectedItems == null)
                {
                    Utils.ReportProgress("No automation(s) selected. Make sure to select one or multiple automations");
                    return;
                }
                var excludedTesters = repository.ExcludedTestersforAutomations(selectedItems);
                WindowTestersSelection wts = new WindowTestersSelection(_tester, excludedTesters);
                if (wts.ShowDialog() == true)
                {
                    excludedTesters = wts.ExcludedTesters;
                    repository.SaveExcludedTestersForAutomations(excludedTesters, selectedItems);
                    repository.SavePendingChanges();
                    LoadAutomations();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        ///  Asks the operator for a barcode and runs the automation that matches it,
        ///  unless a run or edit window is already open.
        /// </summary>
        private void BtnRunAutomationFromBarcode_Click(object sender, RoutedEventArgs e)
        {
            // Unlike RunAutomation, this never compares automations: an open run window always
            // gets a warning and then focus. The editor-open exception lands in the general catch,
            // so HandleException reports it, not HandleExpectedException.
            Utils45.OperatorLogSend(this);
            try
            {
                /* run the automation - first check if a run or edit window is open or not */
                if (_automationeditoractive)
                {
                    /* check if a run window is active */
                    if (ServicesToRunAutomation.RunWindowActive())
                    {
                        /* warn the operator that another automation is running */
                        Utils.MessageBoxImpl.MessageBoxShow(
                            Window.GetWindow(this),
                            CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessage,
                            CondorSigma.Resources.AutomationScreen_RunAutomationAlreadyActiveMessageTitle,
                            MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);

                        /* give the run window Focus */
                        ServicesToRunAutomation.ShowRunWindow(Window.GetWindow(this));
                    }
                    else /* edit window is existing */
                    {
                        throw new AutomationModel.AutomationEditOrRunWindowOpenException("Automation editor already open", AutomationModel.AutomationApplicationErrors.AutomationEditOrRunWindowOpen);
                    }
                }
                else
                {
                    string barCode;
                    if (RequestBarcode(out barCode))
                    {
                        // The barcode is stored in the property, raising PropertyChanged, before
                        // the lookup, so it is available even when no automation matches.
                        Barcode = barCode;
                        RunAutomationFromBarcode(barCode, _tester?.SerialNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Every new selection is reported to the remote host. A failure is handled here, and the
        /// selection itself stays in place.
        /// </summary>
        private void SelectionAutomation_Changed(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            try
            {
                MACR_Automations selectedAutomation = dbAutomations.SelectedItem as WELRORA.SPCDatabase.MACR_Automations;
                if (selectedAutomation != null)
                {
                    ReportSelectedRecipeAndMethodParameters(selectedAutomation);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion -event dispatchers-

        private void BtnRunAsIfRemotelyControlled_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
