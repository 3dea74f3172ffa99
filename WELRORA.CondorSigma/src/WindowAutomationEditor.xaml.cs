/*
 * Hosts the editor for one automation in tabs. The Settings and Sample definitions tabs are built
 * the first time they are brought into view, and the Program editor is built on tab indices 2 and
 * above. The constructor refuses to open while a run window or another edit window is open.
 * Leaving the Program editor stops any running automation, then saves and disposes its view model.
 * Closing the window does the same unload and saves the window placement. Each unload reports
 * renames, updates and method parameters to the remote host when one is given.
 */
using AutomationConverter;
using AutomationModel;
using AutomationModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma.Database;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowAutomationEditor : Window
    {
        /// <summary>
        /// Only its TraceVerbose level is read, to add function-call logging in LoadEditor and the
        /// lazy tab loaders.
        /// </summary>
        private static TraceSwitch logAutomation = new TraceSwitch("logAutomation", "");

        /// <summary>
        /// May be null, in which case unloading skips every report of recipe changes to the host.
        /// </summary>
        private IRemoteHost remoteHost;
        /// <summary>
        /// Holds the title from the XAML, so LoadEditor can append the automation name to a clean
        /// base instead of stacking bracketed names on each load.
        /// </summary>
        string windowTitle = "";

        /// <summary>
        /// Details of the edited automation.
        /// </summary>
        private MachineParameters machineParameters;
        /// <summary>
        /// Shared repository instance; sample definitions, method copies and pending saves in this
        /// window all go through it.
        /// </summary>
        private IDataRepository repository;

        IUserRightsEvaluator _userRightsEvaluator;
        private ITester _tester;
        /// <summary>
        /// The entity edited by all tabs; its name may change while editing and is compared with
        /// originalName when the program is unloaded.
        /// </summary>
        private MACR_Automations automationUnderEdit;

        /// <summary>
        /// The name the automation received when it was first loaded.
        /// </summary>
        private string originalName;
        /// <summary>
        /// Must be given an automation, wire-detect settings and a base control before the
        /// automation model uses it, which is why both PrepareEasyAutomation and
        /// LoadAutomationProgram set these first.
        /// </summary>
        private IAutomationModelServices _automationModelServices = new AutomationModelServicesForDatabase();

        /// <summary>
        /// Non-null only while the Program editor is loaded; it is taken from the editor's
        /// DataContext and reset to null on unload so the next load starts fresh.
        /// </summary>
        AutomationModel.ViewModels.ViewModelAutomationEditor _automationEditorViewModel = null;
        /// <summary>
        /// Assigned only when the tester supplies camera controls, so otherwise null is passed to
        /// GetAutomationEditor.
        /// </summary>
        Window MainWindowinstance;
        /// <summary>
        /// Its run-window flag and edit-window flag are checked in the constructor, and the edit
        /// flag is cleared again in the Closing handler.
        /// </summary>
        HelperClassToKeepTrackOfOpenAutomationWindows helperClassToKeepTrackOfOpenAutomationWindows = new HelperClassToKeepTrackOfOpenAutomationWindows();


        /// <summary>
        /// Used through this() by the full constructor, so machine parameters, repository and base
        /// title are ready before any handler is wired.
        /// </summary>
        public WindowAutomationEditor()
        {
            this.InitializeComponent();

            this.machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            this.repository = DataRepository.GetInstance();

            this.windowTitle = this.Title;
        }

        public WindowAutomationEditor(ITester tester, MACR_Automations automation, IRemoteHost reportRecipeChanges, Window mainWindow, IUserRightsEvaluator userRightsEvaluator, bool startInEasyEditor = false)
            : this()
        {
            Utils45.LogFunctionCall("'" + automation.MACR_AutomationName + "'", this.GetType(), ".ctor");

            _tester = tester;
            _userRightsEvaluator = userRightsEvaluator;
            this.automationUnderEdit = automation;

            if (automation != null)
            {
                this.originalName = automation.MACR_AutomationName;
            }
            this.remoteHost = reportRecipeChanges;

            // The run-window check comes before TestAndSet, so refusing because of a run window
            // does not leave the edit-window flag set.
            if (helperClassToKeepTrackOfOpenAutomationWindows.AnAutomationRunWindowOpen == true)
            {
                throw new CondorSigmaException("Cannot open an edit window when running an automation", ApplicationErrors.AUTOMATION_RUN_WINDOW_ARLEADY_OPEN_WHILE_STARTING_EDIT_WINDOW);
            }
            // TestAndSet returns true when another edit window already holds the flag, so only the
            // first window gets past this point.
            if (helperClassToKeepTrackOfOpenAutomationWindows.TestAndSetAnAutomationEditWindowOpen() == true)
            {
                throw new CondorSigmaException("An automation edit window is already opened", ApplicationErrors.AUTOMATION_EDIT_WINDOW_ALREADY_OPEN);
            }

            // The tester's camera controls are moved into the panel, and the panel is made visible
            // only when at least one control is returned.
            List<System.Windows.UIElement> controls = tester.GetCameraControlsForAutomationEditor();
            if (controls != null && controls.Count > 0)
            {
                Panel_CameraControls.Visibility = System.Windows.Visibility.Visible;
                foreach (System.Windows.UIElement item in controls)
                {
                    Panel_CameraControls.Children.Add(item);
                }
                MainWindowinstance = mainWindow;
            }

            // The editor loads after the window is shown; selecting tab 2 here fires the
            // SelectionChanged handler, which loads the program.
            Loaded += (s, e) =>
            {
                LoadEditor(tester, automation);
                if (startInEasyEditor)
                {
                    tabAutomationEditMenu.SelectedIndex = 2; // Open Easy editor first
                }

            };

            // The loader returns early once the tab content exists, so repeated bring-into-view
            // events cost nothing.
            this.tabitemAutomation.RequestBringIntoView += (s, e) =>
            {
                this.LoadAutomationSettings(tester, automation);
            };

            this.tabitemMethod.RequestBringIntoView += (s, e) =>
            {
                this.LoadAutomationSampleDefinitions(automation, tester);
            };

            // Track changes in tabs. Only unload if moving away from application.
            int selectedIndex = 0;
            // selectedIndex is captured by this lambda and holds the previous tab. For example,
            // going from tab 3 to tab 0 stops the automation, unloads with closing false and calls
            // DisableJoystickButtons with disable false. Going from tab 2 to tab 3 stops the
            // automation but keeps the editor and reloads it.
            this.tabAutomationEditMenu.SelectionChanged += async (s, e) =>
            {
                try
                {
                    if (selectedIndex != this.tabAutomationEditMenu.SelectedIndex)
                    {
                        // Any departure from a program tab stops a running automation, even when
                        // moving to another program tab.
                        if (selectedIndex >= 2) // Moving away from Application editor
                        {
                            await StopRunningAutomation();
                            // The program is unloaded only when the new tab is outside the program
                            // range, because a move between program tabs keeps the view model.
                            if (this.tabAutomationEditMenu.SelectedIndex < 2)
                            {
                                this.NoTaskUnloadAutomationProgram(closing: false);
                            }
                        }
                        if (this.tabAutomationEditMenu.SelectedIndex >= 2) // Moving to Application editor
                        {
                            this.LoadAutomationProgram(automation);
                        }
                        else
                        {
                            ((ITesterSupportForEditingMethods)tester).GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(disable: false);
                        }
                        // Updated only after handling, so the next event compares against the tab
                        // that was actually processed.
                        selectedIndex = this.tabAutomationEditMenu.SelectedIndex;
                    }
                }
                catch (Exception ex)
                {
                    // The handler is an async void lambda, so exceptions are caught here instead
                    // of escaping to the dispatcher.
                    Utils.HandleException(ex);
                }
            };

            // Unloads with closing true so pending program edits are saved. It then clears the
            // edit-window flag so a new editor can open, and stores the window placement in user
            // settings.
            this.Closing += (s, e) =>
            {
                try
                {
                    this.NoTaskUnloadAutomationProgram(closing: true);
                    ((ITesterSupportForEditingMethods)tester).GetJoystickButtonFuctionalityHandler().DisableJoystickButtons(disable: false);
                    helperClassToKeepTrackOfOpenAutomationWindows.AnAutomationEditWindowOpen = false;
                    Properties.Settings.Default.PlacementWindowAutomationEditor = Utils.SerializeWindowPlacement(this);
                    Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        /// <summary>
        /// Called when lowResolutionCamera is set in the related tester in order to prepare the automation window for easy editor
        /// </summary>
        /// <param name="pullMethod">True if Pull is executed, False if Shear is executed</param>
        public void PrepareEasyAutomation(bool pullMethod, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight)
        {
            // The services are configured here because the model call at the end of this method
            // needs them; a new sample definition is then inserted for this automation.
            _automationModelServices.SetAutomation(automationUnderEdit.MACR_AutomationName, automationUnderEdit.MACR_AutomationNr, _tester);
            _automationModelServices.SetWireDetect(machineParameters.WireDetect, machineParameters.HalconDir, machineParameters.PictureDir);
            _automationModelServices.SetBaseControl(UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(this));
            var sample = this.repository.InsertSampleDefinition(this.automationUnderEdit.MACR_AutomationNr);

            // Picks the first method whose lowercased name starts with "default pull" or "default
            // shear", depending on pullMethod.
            var method = this.repository.GetAllMethods(false).FirstOrDefault(m => m.METH_MethodName.ToLower().StartsWith("default " + (pullMethod ? "pull" : "shear")));
            var methodData = this.repository.GetMethodSetting(method);
            // The method is copied only when both the sample and the template exist. The copy is
            // flagged as an automation method and saved, then the sample is pointed at its number
            // and name.
            if (sample != null && method != null)
            {
                var newMethod = this.repository.CopyMethod(method, methodData);
                if (newMethod != null)
                {
                    newMethod.METH_AutomationMethods = true;
                    this.repository.SavePendingChanges();
                    sample.MACR_MethodNr = newMethod.METH_MethodNr;
                    sample.MACR_DefinitionDescription = newMethod.METH_MethodName;
                }
            }
            // The model builds the easy automation into the automation's MACR_Automation from the
            // given heights and lower limit.
            var model = new AutomationModel.Model();
            model.PrepareEasyAutomation(this.automationUnderEdit.MACR_Automation, _tester, _automationModelServices
                , pullMethod: pullMethod
                , lowerLimit: lowerLimit
                , safeHeight: safeHeight
                , alignmentHeight: alignmentHeight
                , sampleHeight: sampleHeight);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Placement is restored once the source is initialized, because the window handle
            // exists from that point.
            Utils.RestoreWindowPlacement(this, Properties.Settings.Default.PlacementWindowAutomationEditor);
        }

        /// <summary>
        /// Load editor to show edited automation.
        /// </summary>
        private void LoadEditor(ITester tester, MACR_Automations automation)
        {
            if (logAutomation.TraceVerbose)
            {
                Utils45.LogFunctionCall(this);
            }

            try
            {
                // The base title plus the bracketed automation name, for example "Editor [Line
                // A]".
                this.Title = windowTitle + " [" + automation.MACR_AutomationName + "]";
                this.LoadAutomationSettings(tester, automation);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the content of the Settings tab.
        /// </summary>
        private void LoadAutomationSettings(ITester tester, MACR_Automations automation)
        {
            // If building the control throws, Content stays null, so the next bring-into-view
            // tries again.
            if (this.groupAutomationSettings.Content == null)
            {
                if (logAutomation.TraceVerbose)
                {
                    Utils45.LogFunctionCall(this);
                }
                try
                {
                    this.groupAutomationSettings.Content = new UserControlAutomationSettings(tester, automation);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        /// <summary>
        /// Load the content of the Sample definitions tab.
        /// </summary>
        private void LoadAutomationSampleDefinitions(MACR_Automations automation, ITester tester)
        {
            if (this.groupSampleDefinition.Content == null)
            {
                if (logAutomation.TraceVerbose)
                {
                    Utils45.LogFunctionCall(this);
                }

                try
                {
                    List<MACR_SampleDefinitions> sampleDefinitions = null;
                    var sampleDefs = repository.GetSampleDefinitionsForAutomation(automation.MACR_AutomationNr);
                    // A null result becomes an empty list, so the control always receives a list.
                    if (sampleDefs == null)
                        sampleDefinitions = new List<MACR_SampleDefinitions>();
                    else
                        sampleDefinitions = sampleDefs.ToList();

                    this.groupSampleDefinition.Content = new UserControlAutomationSampleDefinitions(automation.MACR_AutomationNr, sampleDefinitions, tester);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Stop the automation that runs in the Program editor, if any.
        /// </summary>
        private async Task StopRunningAutomation()
        {
            // Does nothing when the Program editor has never been loaded or was already unloaded.
            if (this._automationEditorViewModel != null)
            {
                await _automationEditorViewModel.Stop("Leaving automation editor screen.");
            }
        }

        /// <summary>
        /// Just stop any currently running script (if running) without changing the current automation view (ensure the editor is disabled)
        /// </summary>
        private void NoTaskUnloadAutomationProgram(bool closing)
        {
            // The view is detached before its view model is saved and disposed.
            this.groupProgramEditor.Content = null;
            if (_automationEditorViewModel != null)
            {
                // The view model saves if needed, with the closing flag, and is then disposed and
                // cleared so that LoadAutomationProgram builds a new one.
                _automationEditorViewModel.NoTaskSaveAutomationIfNeeded(closing: closing);
                _automationEditorViewModel?.Dispose();
                _automationEditorViewModel = null;
            }
            if (this.remoteHost != null)
            {
                // For a rename from "A" to "B" the host gets ReportRecipeDeleted("A") and then
                // ReportRecipeUpdated("B"). originalName becomes "B", so later unloads do not
                // report the deletion again.
                if (this.originalName != this.automationUnderEdit.MACR_AutomationName)
                {
                    this.remoteHost.ReportRecipeDeleted(this.originalName);
                    this.originalName = this.automationUnderEdit.MACR_AutomationName;
                }
                this.remoteHost.ReportRecipeUpdated(this.automationUnderEdit.MACR_AutomationName);
                this.ReportSelectedRecipeAndMethodParameters(this.automationUnderEdit);
            }
        }

        /// <summary>
        /// Load the content of the Program editor tab.
        /// </summary>
        private void LoadAutomationProgram(MACR_Automations automation)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                // Services setup and format conversion run only when no view model exists; a
                // reload between program tabs skips them.
                if (_automationEditorViewModel == null)
                {
                    // Not sure if these things are needed first time, but it should not hurt to call twice.
                    _automationModelServices.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, _tester);
                    _automationModelServices.SetWireDetect(machineParameters.WireDetect, machineParameters.HalconDir, machineParameters.PictureDir);
                    _automationModelServices.SetBaseControl(UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(this));

                    // Conversion is offered when the automation has no program in the new format
                    // but old automation entries exist; the dialog defaults to No.
                    if (automation.MACR_Automation == null && repository.CheckIfAutomationEntriesExistForAutomation(automation.MACR_AutomationNr))
                    {
                        // Automation conversion is needed
                        if (Utils.MessageBoxImpl.MessageBoxShow(this, "Current automation needs to be converted to the new automation format. Click Yes to confirm. Click No to skip this step and stop editing.",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Warning,
                                                    MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // Convert the automation
                            try
                            {
                                ConvertAutomationFromDatabase.ConvertAutomation(automation, repository, _automationModelServices);
                                Utils.MessageBoxImpl.MessageBoxShow(this, "Automation conversion of '" + automation.MACR_AutomationName + "' was successful");
                            }
                            catch (AutomationConversionException ex)
                            {
                                // Conversion errors from the exception are listed in a modal
                                // window owned by this editor, so it stays above it.
                                Utils.HandleException(ex);

                                var list = new ListBox() { ItemsSource = ex.errors };
                                var errorWindow = new WindowResizableWithClose(list)
                                {
                                    Title = "Automation conversion errors for automation '" + automation.MACR_AutomationName + "'",
                                    Owner = this // To be sure that it does not cover the automation editor
                                };
                                errorWindow.ShowDialog();
                            }
                        }
                        // If the user declined or the conversion left no program, no editor is
                        // shown.
                        if (automation.MACR_Automation == null )
                        {
                            return;
                        }
                    }
                }

                AutomationModel.Model model = new AutomationModel.Model();
                if (model != null)
                {
                    // The current view model is passed in. Its replacement is read from the
                    // returned editor's DataContext and becomes null if that DataContext is of
                    // another type.
                    var editor = model.GetAutomationEditor(automation.MACR_Automation, _tester, _automationModelServices, _userRightsEvaluator, _automationEditorViewModel, MainWindowinstance);
                    _automationEditorViewModel = editor.DataContext as AutomationModel.ViewModels.ViewModelAutomationEditor;
                    this.groupProgramEditor.Content = editor;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Save all pending changes and close window if necessary.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // Only leading and trailing spaces are trimmed from the name before saving; other
                // whitespace stays.
                automationUnderEdit.MACR_AutomationName = automationUnderEdit.MACR_AutomationName.Trim(' ');

                // A failed save is handled on its own so the window still closes; Close raises the
                // Closing handler, which unloads the program.
                try
                {
                    this.repository.SavePendingChanges();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }

                this.Close();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Report the selected recipe to the host
        /// </summary>
        /// <param name="selectedAutomation"> Parameters of the automation</param>
        private void ReportSelectedRecipeAndMethodParameters(MACR_Automations selectedAutomation)
        {
            if (this.remoteHost != null)
            {
                this.remoteHost.ReportSelectedRecipe(selectedAutomation.MACR_AutomationName);

                // Each method of the automation that implements IMethodExport has its parameters
                // reported; other methods are skipped.
                var methods = this.repository.GetAllMethodsOfAutomation(selectedAutomation);

                if (methods != null)
                {
                    foreach (IMethod method in methods)
                    {
                        IMethodExport methodExport = method as IMethodExport;

                        if (methodExport != null)
                        {
                            this.remoteHost.ReportMethodParameters(methodExport);
                        }
                    }
                }
            }
        }
    }
}
