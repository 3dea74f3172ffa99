/*
 * Builds and wires up the main window when it is constructed. First the window sets itself as the
 * binding source, hooks the global exception and progress events, and reads the machine
 * parameters. It then sets up the composition container, object factory and database repository.
 * Next it rebuilds the peripheral list from the cameras and tweezers found and hands services to
 * MachineParameters. It registers lazy-loading handlers that create each screen's content when the
 * screen is brought into view and drop it when hidden. Finally it creates the tester and
 * configures the SPC model and user rights. Each step depends on state set by an earlier one, so
 * the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using AutomationConverter;
using AutomationModel;
using AutomationModel.Helpers;
using DialogServiceProvider;
using System.Data.Entity;
using Microsoft.Win32;
using WELRORA.CondorSigma.Database;
using WELRORA.CondorSigma.Services;
using WELRORA.MeasurementResultStatistics;
using WELRORA.Mock.Camera;
using WELRORA.PluggableDeviceFactory;
using WELRORA.QueryModel.Service;
using WELRORA.ReportGeneratorUtilsStimulSoft;
using WELRORA.ResultCodesCore;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCDatabase.ViewModels;
using WELRORA.SPCDatabase.Views;
using WELRORA.SPCModel;
using WELRORA.WafermapBitmapManipulation;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.XceedDatagridExtensions;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow: Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator, IMEFCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// These fields are initialized in their declaration.
        /// </summary>
        private readonly object syncObjectErrors = new LockClass();
        private readonly object syncObjectResolvableErrors = new LockClass();
        private readonly object syncObjectErrorFile = new LockClass();
        private readonly object syncObjectRemoteControl = new LockClass();
        /// <summary>
        /// Everything after the early setup runs inside one outer try, so a failure in any later
        /// step is passed to Utils.HandleException and the remaining steps are skipped, while the
        /// window is still constructed.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // With the window as its own DataContext, XAML bindings without an explicit source
            // resolve against the window's own properties.
            DataContext = this;

            // The dialog service must exist before the SystemStateManager is built, because that
            // manager receives this field by reference.
            _dialogService = new DialogServiceProviderImpl(this);

            // NameScopes have to be added manually according to WPF documentation, https://msdn.microsoft.com/en-us/library/ms705870(v=vs.110).aspx
            // as can be seen with the x:Name ContextMenu in WaferMapWindow.xaml.
            foreach (var dependencyObject in new DependencyObject[] {contextMenuWafermapWindow, contextMenuAutomationTab })
            {
                // Context menus are not in the window's logical tree, so they get the window's
                // NameScope; otherwise x:Name references inside them would not resolve.
                NameScope.SetNameScope(dependencyObject,
                    NameScope.GetNameScope(this));
            }

            // These handlers are attached before any configuration work, so exceptions and
            // progress reported by later steps already reach the window.
            Utils.ApplicationExceptionOccurred +=
                Utils_ApplicationExceptionOccurred;
            Utils.ProgressChanged += Utils_ProgressChanged;

            Properties.Settings settings = Properties.Settings.Default;
            // The settings type name is written as a header, and the full configuration text
            // follows on the next trace line.
            Trace.WriteLine("App.config (" + settings.GetType().FullName +
                            "):");
            Trace.WriteLine(GetAppConfig());

            SetTitle();

            // Later steps dereference MachineParameters without a null check (menus, directory
            // creation, injection), so the Context singleton must already hold it here.
            MachineParameters = Context.GetInstance().MachineParameters;

            //Open DeviceFactory
            InitializeMEF();

            // The factory reads the composition container from the same Context singleton, which
            // is why InitializeMEF is called just before it.
            _objectFactory = new CondorSigmaObjectFactory4MEFWithDeserializationSupport(
                Context.GetInstance().CompositionContainer);

            // Concrete databse connection is established.
            GetRepository();
            // The automation model services are created after GetRepository, so the repository
            // field is already assigned when they are built.
            _automationModelServices = new AutomationModelServicesForDatabase();

            // The options menu and the method-group placeholder bind directly to MachineParameters
            // rather than to the window.
            menuOptions.DataContext = MachineParameters;
			placeHolderMethodGroups.DataContext = MachineParameters;

            // The directories are created before their paths are published to ResultCode and
            // FieldItem further down.
            MachineParameters.CreateDirectories();

            #region Shutdown event handler.  Executed by Windows before the program gets OS terminated.
            // SessionEnding is raised by Windows when the user logs off or the system shuts down,
            // so the application can react before it is terminated.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            #endregion

            // Configuration failures of the system are collected by this try and reported by the
            // catch at the end of the constructor.
            try
            {
                // execute try-catch for all issues related to the system configuration
                #region Code to create system
                try
                {
                    // FindResource throws if the key is missing, and the catch reports it as
                    // non-fatal; if the resource exists but is not a SolidColorBrush, the 'as'
                    // cast leaves the brush null.
                    WELRORA_Red_Color = FindResource("PELVILIA_Red") as SolidColorBrush;

                }
                catch (ResourceReferenceKeyNotFoundException e)
                {
                    Utils.HandleException(e, false);
                }

                #region Peripherals

                try
                {
                    // If tweezerContainer is null, tweezers becomes null through the
                    // null-conditional call; AddPeripheralsWithMultipleInstances checks for that
                    // case.
                    tweezers = tweezerContainer?.GetAll();
                }
                catch (DllNotFoundException e) when (e.Message.Contains("WELRORA.Communications.dll"))
                {
                    // The filter catches only load failures that mention the communications DLL;
                    // in a 64-bit process the error is wrapped with an install hint, and in a
                    // 32-bit process the original exception is reported instead.
                    if (Utils.IsRunningIn64BitMode())
                        Utils.HandleException
                            (new CondorSigmaException
                                ("Cannot control the tweezer. Try installing 'vcredist_x64.exe' from Resources\\Install\\Microsoft",
                                    ApplicationErrors.TweezerImageDirectoryInaccessible, e), false);
                    else
                    {
                        // In a 32-bit process no install hint is given, and the DLL load failure
                        // is reported unchanged as a non-fatal error.
                        Utils.HandleException(e, false);
                    }
                }
                catch (Exception e)
                {
                    // Any other failure while listing tweezers is reported as non-fatal, so
                    // startup continues without tweezers.
                    Utils.HandleException(e, false);
                }

                // FindCameras may return null; the loop below and the peripheral list rebuild both
                // guard against that.
                cameras = FindCameras();

                if (cameras != null)
                {
                    // Inject the calibration report generator into any compatible cameras that need it.
                    foreach (ICameraApi camera in cameras)
                    {
                        // Each camera is checked against both interfaces independently, so a
                        // camera implementing both receives the report generator and the
                        // authorisations.
                        if (camera is IAcceptsCalibrationReportGenerator applicationUsesReportGenerator)
                        {
                            applicationUsesReportGenerator.SetCalibrationReportGenerator(reportGenerator);
                        }

                        if (camera is ICanSetSoftwareUserInterfaceAuthorisations cameraNeedsAuthorisations)
                        {
                            // Cameras that take authorisations get the same softwareAuthorisations
                            // object the window itself uses.
                            cameraNeedsAuthorisations.SetSoftwareUserInterfaceAuthorisations(softwareAuthorisations);
                        }
                    }
                }


				// Initialise the system state manager after the machine parameters have been configured.
				ISemiE10ToStacklightStateMapper stacklightStateMapper = MachineParameters?.Config?.SemiE10ToStacklightStateMapper;
				// The stacklight mapper may be null when MachineParameters or its Config is null;
				// it is passed by reference together with the stack light and dialog service.
				systemStateManager = new SystemStateManager(ref stackLight, ref stacklightStateMapper, ref _dialogService);

				// Removing all cameras and tweezers first, then adding the current ones, leaves
				// each instance in the list exactly once; calling the add step alone a second time
				// would duplicate them.
				RemovePeripheralsWithMultipleInstances();
                AddPeripheralsWithMultipleInstances();

                // Injection runs after the peripheral list is final and before any screen can be
                // opened, since the screens read these services from MachineParameters.
                InjectInjectablesInMachineParameters();

				// These subscriptions stay for the lifetime of the window and react to later
				// parameter and user changes.
				MachineParameters.PropertyChanged += MachineParameters_PropertyChanged;
				MachineParameters.UserChanged += MachineParameters_UserChanged;
                // This is handled before "UseSoftwareUserInterfaceAuthorisations" is set.
                CultureInfoHelper.UICultureChanged += (s, e) =>
                {
                    // The event may carry a null UI culture; layout direction is then left
                    // unchanged, but the reload flag below is still set.
                    CultureInfo uiCulture = e.NewUICulture;
                    if (uiCulture != null)
                    {
                        TextInfo textInfo = uiCulture.TextInfo;
                        // A right-to-left culture flips the whole window, for example to
                        // RightToLeft when the new UI culture's TextInfo.IsRightToLeft is true.
                        FlowDirection = textInfo.IsRightToLeft
                            ? FlowDirection.RightToLeft
                            : FlowDirection.LeftToRight;
                        IsTopToBottomLanguage = CultureInfoHelper.IsTopToBottomLanguage(uiCulture);
                    }

                    // The user authorisation groups handler reads this flag, rebuilds its content
                    // with the new culture and then clears it.
                    softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = true;
                };
                // These static paths are shared by all ResultCode and FieldItem instances and take
                // their values from MachineParameters.
                ResultCode.ImageDirectory = MachineParameters.ResultcodeImagesDir;
                FieldItem.FieldItemImagesPath = MachineParameters.FieldItemImagesDir;

                // The placeholder handlers share one pattern: when visible and enabled, they set
                // the side bar text and create content only if none exists; otherwise they set
                // Content to null so it is rebuilt next time. Errors are reported, not rethrown.
                placeHolderSoftwareSettings.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderSoftwareSettings.Visibility == Visibility.Visible && placeHolderSoftwareSettings.IsEnabled)
                        {
                            // The side bar text is set only while the first menu tab is selected,
                            // so index 0 shows "Software settings" and any other index leaves the
                            // text unchanged.
                            if (MainTabControlMenu.SelectedIndex == 0)
                                SideBarText = CondorSigma.Resources.Software_settings;
                            // The content is held by groupSoftwareSettings, not by the
                            // placeholder, and receives the window twice plus the tester.
                            if (groupSoftwareSettings.Content == null)
                                groupSoftwareSettings.Content = new UserControlSoftwareSettings(this, this, Tester);
                        }
                        else
                        {
                            groupSoftwareSettings.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
                // Result code groups follow the same lazy create-and-release pattern as the
                // software settings screen.
                placeHolderResultcodeGroup.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderResultcodeGroup.Visibility == Visibility.Visible && placeHolderResultcodeGroup.IsEnabled)
                        {
                            // Unlike the software settings screen, this side bar text is set
                            // regardless of which menu tab is selected.
                            SideBarText = CondorSigma.Resources.Resultcode_groups;
                            if (placeHolderResultcodeGroup.Content == null)
                                placeHolderResultcodeGroup.Content = new UserControlResultcodeGroup();
                        }
                        else
                        {
                            placeHolderResultcodeGroup.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
                // The query screen pushes authorisations on every bring-into-view and has no
                // hidden branch, so its content is kept once created.
                placeholderQueryScreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeholderQueryScreen.Visibility == Visibility.Visible && placeholderQueryScreen.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Query;

                            // Pass authorisations into the query service.
                            if (softwareAuthorisations != null && MachineParameters.CurrentUser != null)
                            {
                                // The authorisations are refreshed before the overview is created
                                // or shown again, so a change of user is applied on the next
                                // visit.
                                _spcQueryModelService.SetQueryScreenAuthorisations(softwareAuthorisations.Authorisations, MachineParameters.CurrentUser.IsWELRORAUser);
                            }

                            // The overview is built once from the query service and then reused on
                            // later visits, since this handler never clears it.
                            if (placeholderQueryScreen.Content == null)
                                placeholderQueryScreen.Content = _spcQueryModelService.GetQueriesOverview(SPCServicesForQuery.Instance);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
           
                // The forms editor is created lazily, like the other screens, and released when
                // the placeholder is hidden.
                placeholderForms.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeholderForms.Visibility == Visibility.Visible && placeholderForms.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Form_editor;
                            if (placeholderForms.Content == null)
                                placeholderForms.Content = SPCModel.SPCModel.GetSPCFormsEditor(null);
                        }
                        else
                        {
                            placeholderForms.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
                // The methods screen uses the same lazy pattern, but it also refreshes its
                // authorisations after creation.
                placeholderMethods.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeholderMethods.Visibility == Visibility.Visible && placeholderMethods.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Methods;
                            if (placeholderMethods.Content == null)
                                placeholderMethods.Content = SPCModel.SPCModel.GetMethodsOverview();
                            // Authorisations are applied on every bring-into-view, not only at
                            // creation, so changed rights take effect on an already created
                            // overview.
                            SPCModel.SPCModel.SetMethodsScreenAuthorisations(softwareAuthorisations.Authorisations);
                        }
                        else
                        {
                            placeholderMethods.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                // The users screen uses the same lazy create-and-release pattern as the other
                // placeholders.
                placeHolderUsersScreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderUsersScreen.Visibility == Visibility.Visible && placeHolderUsersScreen.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Users;
                            
                            // Initialize the page
                            if (placeHolderUsersScreen.Content == null)
                            {
                                var control = new UserControlUsers();
                                // The control is created with no arguments and kept until the
                                // placeholder is hidden.
                                placeHolderUsersScreen.Content = control;
                            } 
                        }
                        else
                        {
                            placeHolderUsersScreen.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                // This screen is rebuilt when it is empty and also when the UI culture changed
                // since its last creation.
                placeHolderUserGroupsScreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderUserGroupsScreen.Visibility == Visibility.Visible && placeHolderUserGroupsScreen.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.User_authorisation_groups;
                            if (placeHolderUserGroupsScreen.Content == null || softwareAuthorizationShouldBeReloadedBecauseOfCultureChange)
                            {
                                QueryUserControlsforUserRights(); // Make sure the _authorisationItems have been set
                                // The group control is built from the current
                                // softwareAuthorisations, after QueryUserControlsforUserRights has
                                // refreshed them.
                                placeHolderUserGroupsScreen.Content = new UserControlUserGroups(softwareAuthorisations);
                                // The flag is cleared only after a successful rebuild; if
                                // construction throws, the next visit tries again.
                                softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = false;
                            }
                        }
                        else
                        {
                            placeHolderUserGroupsScreen.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                // The test screen uses the same lazy pattern, but its content is filled in by a
                // separate method.
                placeHolderTestScreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderTestScreen.Visibility == Visibility.Visible &&
                            placeHolderTestScreen.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Test;
                            // BringTestScreenIntoView fills the content; it is called only when
                            // the placeholder is empty.
                            if (placeHolderTestScreen.Content == null)
                                BringTestScreenIntoView();
                        }
                        else
                        {
                            placeHolderTestScreen.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
                // Publishing this delegate in a static lets other code reload the tester screen
                // without holding a reference to the window.
                WindowHelper.ReloadMainTesterScreen = () => BringTestScreenIntoView();

                // The GRR screen follows the same pattern as the test screen.
                placeHolderGRRscreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderGRRscreen.Visibility == Visibility.Visible &&
                            placeHolderGRRscreen.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.GRR;
                            // BringGRRScreenIntoView is called only when the placeholder is empty.
                            if (placeHolderGRRscreen.Content == null)
                                BringGRRScreenIntoView();
                        }
                        else
                        {
                            placeHolderGRRscreen.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
				// The automation screen follows the same lazy pattern, with an extra catch for
				// database command failures.
				placeHolderAutomation.RequestBringIntoView += (s, e) =>
				{
					try
					{
						if (placeHolderAutomation.Visibility == Visibility.Visible &&
							placeHolderAutomation.IsEnabled)
						{
							SideBarText = CondorSigma.Resources.Automation;
							if (placeHolderAutomation.Content == null)
								BringAutomationIntoView();
						}
						else
						{
                            placeHolderAutomation.Content = null;
						}
					}
                    catch (System.Data.EntityCommandExecutionException ex)
                    {
                        // A database command failure while loading automation is reported through
                        // ReportError as a version-mismatch database error rather than as a
                        // generic exception.
                        Utils.ReportError(new CollectedDatabaseFunctionsException("Database error (may have to be updated)", ApplicationErrorsDb.VersionMismatch, ex));
                    }
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				};

				// The tester setup control receives the tester and the window and is released when
				// hidden.
				placeHolderTesterSetup.RequestBringIntoView += (s, e) =>
				{
					try
					{
						if (placeHolderTesterSetup.Visibility ==
							Visibility.Visible && placeHolderTesterSetup.IsEnabled)
						{
							SideBarText = CondorSigma.Resources.Tester_setup;
							if (placeHolderTesterSetup.Content == null)
								placeHolderTesterSetup.Content =
									new UserControlTesterSetup(Tester, this);
						}
						else
						{
							placeHolderTesterSetup.Content = null;
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				};

				// The MU setup screen applies the current user's locale before deciding whether to
				// show its content.
				placeHolderMUSetup.RequestBringIntoView += (s, e) =>
				{
					try
					{
                        // Because with a language change the user object is changed, but no place for the localize
                        // of the SPC datagrids was done, the current cultures were set here.
                        CultureInfoHelper.ChangeLocale(MachineParameters.CurrentUser.Culture,
                            MachineParameters.CurrentUser.UICulture);
					    // The locale change above runs on every bring-into-view, even when hidden;
					    // if CurrentUser is null, the resulting exception is reported by the catch
					    // and no content is created.
					    if (placeHolderMUSetup.Visibility ==
							Visibility.Visible && placeHolderMUSetup.IsEnabled)
						{
							SideBarText = CondorSigma.Resources.MU_setup;
							if (placeHolderMUSetup.Content == null)
							{
                                Trace.WriteLine("Load the MU setup");
								// The MU setup control is created only when the placeholder is
								// empty, and a trace line records each creation.
								placeHolderMUSetup.Content =
									new UserControlMUSetup(Tester, this);
							}
						}
						else
						{
							placeHolderMUSetup.Content = null;
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex);
					}
				};

                // The calibration screen uses the same lazy create-and-release pattern, with the
                // tester and the window as arguments.
                placeHolderCalibration.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        if (placeHolderCalibration.Visibility == Visibility.Visible &&
                            placeHolderCalibration.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.Calibration;
                            if (placeHolderCalibration.Content == null)
                                placeHolderCalibration.Content = new UserControlCalibration(Tester, this);
                        }
                        else
                        {
                            placeHolderCalibration.Content = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                //Init SPC data export visual control
                placeholderSPCDataExport.RequestBringIntoView += (s, e) =>
                {
                    // The SPC export screen is created only when export types are available.
                    try
                    {
                        if (placeholderSPCDataExport.Visibility == Visibility.Visible && placeholderSPCDataExport.IsEnabled)
                        {
                            SideBarText = CondorSigma.Resources.SPCExport;
                            // If AvailableExportTypes is null, the placeholder stays empty and
                            // creation is tried again on the next bring-into-view.
                            if (placeholderSPCDataExport.Content == null)
                                if (MachineParameters.AvailableExportTypes != null)
                                    placeholderSPCDataExport.Content = new UserControlSPCDataExport();
                        }
                        else
                        {
                            placeholderSPCDataExport.Content = null;
                        }
                    }

                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                // The tester information tab has no visibility check and never clears its content,
                // so the overview is captured once, on first view.
                TabItemInfoTester.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        SideBarText = CondorSigma.Resources.Tester_information;
                        if (placeHolderInfoTester.Content == null)
                            placeHolderInfoTester.Content =
                                new UserControlInfo(GetOverview());
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
                uiElementInfoMessages.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        // Only the side bar text changes here; the error counters are updated in
                        // the Unloaded handler below.
                        SideBarText = CondorSigma.Resources.Software_information;
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };

                uiElementInfoMessages.Unloaded += (s, e) =>
                {
                    // The first Unloaded event is ignored, and from the second one on the viewed
                    // count catches up. For example, the first unload sets the counter to 1 and
                    // changes nothing; the second sets it to 2 and copies NrOfErrors into
                    // NrOfErrorsLastViewed.
                    if (++nrOfTimesInUnloaded > 1)
                    {
                        NrOfErrorsLastViewed = NrOfErrors;
                    }
                };

                TabItemServiceScreen.RequestBringIntoView += (s, e) =>
                {
                    try
                    {
                        // The service screen tab only updates the side bar text.
                        SideBarText = CondorSigma.Resources.Service_screen;
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                };
				#endregion
				#endregion

				#region Set up Tester
				// The tester must be created before the SPC model is configured, because
				// SPCModel.Set receives the Tester property.
				Trace.WriteLine("@@@ Calling 'InitializeTester'");
                InitializeTester();
                #endregion

                // Using the SPC Model set the dependencies of the model.
                SPCModel.SPCModel.Set(Tester, MachineParameters, MachineParameters, MachineParameters, _repository, MachineParameters, new GradingWindowServices(), new SPCWarningWindowServices());
                // Registering the window as evaluator comes after Set;
                // ReconnectDatabaseAndResetApplication uses a non-null evaluator as its sign that
                // the SPC model has already been configured.
                SPCModel.SPCModel.SetUserRightsEvaluator(this);

                // Loaded and Closing are attached only if all earlier steps in the outer try
                // succeed.
                this.Loaded += MainWindow_Loaded;
                Closing += MainWindow_Closing;

                // PreviewKeyDown tunnels from the window down, so KeyDownCatcher sees key presses
                // before any child control does.
                PreviewKeyDown += KeyDownCatcher;

                //Init spc query services

                if (MachineParameters != null && _repository != null)
                    _spcQueryModelService =
                        new SpcQueryModelService(
                            MachineParameters,
                            MachineParameters,
                            MachineParameters,
                            _repository.GetQueryCommandConnectionString());

                // The rights-related user controls are queried before the authorisations are
                // applied, the same order the user groups screen uses.
                QueryUserControlsforUserRights();
                SetUserAuthorisations();
                // With no logged-in user, a missing tester raises TesterNotConnected, which the
                // outer catch reports; otherwise both joysticks are disabled.
                if (User == null)
                {
                    if (Tester == null)
                        throw new CondorSigmaException("Tester not connected", ApplicationErrors.TesterNotConnected);

                    Tester.EnableJoysticks(false, false);
                }

                //Init thread stats logger
                if (Properties.Settings.Default.LogThreadStates)
                {
                    // The thread stats logger is created only when the LogThreadStates setting is
                    // on; otherwise the field is left as it is.
                    threadStatsLogger = new ThreadStatsLogger();
                }
            }
            catch (Exception e)
            {
                // Reports any setup failure; the window still finishes construction, but without
                // the steps that follow the failing one.
                Utils.HandleException(e);
            }
        }

        private void GetRepository()
        {
            // Each call replaces the repository field with the DataRepository singleton;
            // reconnection calls this again after the connection string changes.
            _repository = DataRepository.GetInstance();
        }

        /// <summary>
        /// Several peripherals (cameras, tweezers) might be available on multiple devices. This method removes all instances of all the peripherals
        /// from the peripheral list, so the instances can then be added again with guaranteed identical types.
        /// </summary>
        private void RemovePeripheralsWithMultipleInstances()
        {
            // When Peripherals is null, nothing is removed.
            if (Peripherals != null)
            {
                // Two separate passes remove cameras and tweezers; a peripheral that is both is
                // removed by the first pass.
                Peripherals.RemoveAll(p => p is ICameraApi);
                Peripherals.RemoveAll(p => p is ITweezer);
            }
        }

        /// <summary>
        /// Several peripherals (cameras, tweezers) might be available on multiple devices. This method (re)issues the command to add all
        /// the requested instances to the list of peripherals.
        /// </summary>
        private void AddPeripheralsWithMultipleInstances()
        {
            if (cameras != null)
            {
                // All found cameras are added, while tweezers are added only when they also
                // implement IPeripheral; others are skipped.
                Peripherals.AddRange(cameras);
            }
            if (tweezers != null)
            {
                foreach (ITweezer tweezer in tweezers)
                {
                    if (tweezer is IPeripheral peripheral)
                    {
                        // A tweezer that does not implement IPeripheral still stays in the
                        // tweezers field but is left out of the peripheral list.
                        Peripherals.Add(peripheral);
                    }
                }
            }
        }

        /// <summary>
        /// The MachineParameters class needs a number of 'injectables', i.e. variants on this application of other classes, especially to make the SPC work.
        /// The bundle of instructing MachineParameters to inject the right item is combined 'at one place 
        /// </summary>
        private void InjectInjectablesInMachineParameters()
        {
            // Each service is handed to MachineParameters as it is, including null values; only
            // WireDetect, MethodTypesList and ExportTypesList are checked for null here.
            MachineParameters.Inject(lookupRecipeNameService);
            MachineParameters.Inject(barcodeScanner);
            MachineParameters.Inject(DynamicCalibrationEvaluator);
            MachineParameters.Inject(LookupMethodNameService);
            MachineParameters.Inject(WireDetect);
            MachineParameters.Inject(Evaluator);
            MachineParameters.Inject(ExternalInputTrigger);

            // The AOIDetect has to be injected into BaseMethod static property (for SetupMetrologyChart)
            if (WireDetect != null)
            {
                // The static AOIDetect is shared by all methods and is only replaced when a
                // WireDetect instance exists; otherwise any earlier value stays.
                BaseMethod.AOIDetect = WireDetect;
            }

            MachineParameters.Inject(PostMeasurementAction);

            if (MethodTypesList != null)
            {
                // Duplicates are removed with default equality before the list is injected, so [A,
                // B, A] becomes [A, B], and the property itself is replaced.
                this.MethodTypesList = MethodTypesList.Distinct().ToList();
                MachineParameters.Inject(MethodTypesList);
            }

            try
            {
				if (ExportTypesList != null)
				{
					MachineParameters.Inject(ExportTypesList);

                    // Each exporter is initialized and given the Evaluator in its own try, so one
                    // failing exporter is reported and the rest still get set up.
                    foreach (ISPCDataExport dataExport in ExportTypesList)
                    {
                        try
                        {
                            //itterating through exporters and initializing them

                            dataExport.Init();

                            // inject evaluator
                            dataExport.InjectEvaluator(Evaluator);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures of the injection itself or of enumerating
                // ExportTypesList, which the per-exporter try cannot reach.
                Utils.HandleException(ex);
            }

            // The cached method types are derived from the already deduplicated MethodTypesList,
            // which may be null when none were found.
            MachineParameters.Inject(
                MethodTypesCache.GetCachedMethodTypesPlusAll(MethodTypesList));
            // The remote host and graph engine are injected last, after the export setup has
            // finished.
            MachineParameters.Inject(remoteHost);
            MachineParameters.Inject(GraphEngine);
        }

        /// <summary>
        /// Startup of the Tester. 
        /// </summary>
        /// <exception cref="ApplicationException"></exception>
        private void InitializeTester()
        {

            #region Code for connection to the Tester (hardware)

            // Trace markers prefixed with @@@ bracket the tester startup in the log.
            Trace.WriteLine("@@@ InitializeTester");

            try
            {
                // If the device factory cannot be created because of a WMI error, the failure is
                // reported and the method returns before any tester is created.
                pluggableDeviceFactory = new PluggableDeviceFactory.PluggableDeviceFactory();
            }
            catch (ManagementException me)
            {
                Utils.HandleException(new CondorSigmaException(
                    "WMI might be corrupt (See https://stackoverflow.com/questions/6918265/c-sharp-invalid-class-in-a-simple-wmi-query)",
                    ApplicationErrors.PluggableDeviceFactoryInitializationError, me));
                return;
            }
            
            try
            {
                // The factory field is copied into a local once, so the null check and all later
                // uses refer to the same instance.
                var objFac = _objectFactory;
                if (objFac != null)
                {
                    // The tester is created by its type name through the object factory.
                    Tester = objFac.CreateTester("WELRORA.CoreCondorSigma.CoreCondorSigma");
                    // Only ApplicationAlreadyRunningException is caught below; any other exception
                    // from creating or injecting the tester propagates to the constructor's outer
                    // catch.
                    Tester.TestAlreadyRunning();
                    IObjectFactory objectFactory = objFac;
                    Tester.Inject(ref objectFactory);   // In Heavy testing there were multiple instances of objectFactory, because of this timeout error after 2 weeks heavy testing (uutp always worked)
                    IMachineParameters machineParameters = MachineParameters;
                    // The parameters are copied into a local interface variable because ref
                    // arguments need a variable of exactly the parameter's type.
                    Tester.Inject(ref machineParameters);
                    // The window acts as the tester's automation execution engine, which is one of
                    // the interfaces this class implements.
                    Tester.SetAutomationExecutionEngine(this);
                    // The 'as' cast passes null if the tester does not implement IPluggableDevice.
                    pluggableDeviceFactory.RegisterUsbDevice(Tester as IPluggableDevice);
                }
                else
                {
                    // Without an object factory no tester is created, and only a trace line
                    // records it.
                    Trace.WriteLine("@@@ objectFactory == null");
                }
            }
            catch (ApplicationAlreadyRunningException ex)
            {
                // The second instance is reported as an expected exception, then the user is told
                // in a message box.
                Utils.HandleExpectedException(ex, true);
                Utils.MessageBoxImpl.MessageBoxShow(null, CondorSigma.Resources.The_application_is_already_running);
            }

            #endregion Code for connection to the Tester (hardware)
        }

        /// <summary>
        /// Returns true if the database version can be retreived, which means the connection string is set correctly
        /// and the database is available.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool VerifyDatabaseConnection(out string errorMessage)
        {
            try
            {
                // The version number is discarded; the only test is whether the call completes
                // without throwing.
                _repository.GetDatabaseVersionNumber();
                errorMessage = null;
                return true;
            }
            catch (System.Data.Entity.Core.EntityException e)
            {
                // For an EntityException wrapping a SqlException, the SQL message is returned
                // because it names the actual connection problem, while other cases use the outer
                // message.
                if (e.InnerException is System.Data.SqlClient.SqlException sqlEx)
                {
                    errorMessage = sqlEx.Message;
                }
                else
                {
                    errorMessage = e.Message;
                }
            }
            catch (Exception e)
            {
                // Any other failure also yields false, carrying that exception's message.
                errorMessage = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Edit the SPCDatabaseEntities connection string to the new location of the database
        /// </summary>
        /// <param name="errorMessage"></param>
        private void EditConnectionString(string errorMessage = null)
        {
            try
            {                  
                // Reading the entry fails with an exception if the connectionStrings section or
                // the SPCDatabaseEntities entry is missing; the catch reports it and no dialog is
                // shown.
                string connectionString = ((ConnectionStringsSection)ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None)
                    .GetSection("connectionStrings")).ConnectionStrings["SPCDatabaseEntities"].ConnectionString;

                // The optional error message is passed to the dialog's view model, and the window
                // is set as owner so the dialog stays on top of it.
                ViewWindowEditConnectionString viewWindowEditConnectionString = new ViewWindowEditConnectionString(new ViewModelEditConnectionString(errorMessage))
                {
                    Owner = this
                };
                
                // ShowDialog returns a nullable bool, and only an explicit true restarts the
                // application; false or null leave it running.
                if (viewWindowEditConnectionString.ShowDialog() == true)
                {
                    RestartApplication();
                }
                
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

        }

        /// <summary>
        /// Reconnect to database, reconnect all database services and reset the application.
        /// </summary>
        private void ReconnectDatabaseAndResetApplication()
        {
            //Provide tester with object factory so it can get new local settings if changes have occured.
            var objFac = _objectFactory;
            // Re-injecting the factory and parameters lets the tester pick up changed local
            // settings; without a factory the tester keeps its old ones.
            if (objFac != null)
            {
                IObjectFactory objectFactory = objFac;
                Tester.Inject(ref objectFactory);   // In Heavy testing there were multiple instances of objectFactory, because of this timeout error after 2 weeks heavy testing (uutp always worked)
                IMachineParameters machineParameters = MachineParameters;
                Tester.Inject(ref machineParameters);
            }

            // The repository is fetched again so later database calls use the new connection.
            GetRepository();
            // The SPC model is only reconfigured if the constructor previously got as far as
            // registering the user rights evaluator.
            if (WELRORA.SPCModel.SPCModel.UserRightsEvaluator != null)
            {
                SPCModel.SPCModel.Set(Tester, MachineParameters, MachineParameters, MachineParameters, _repository, MachineParameters, new GradingWindowServices(), new SPCWarningWindowServices());
            }

            // The UI reset is run through Invoke, so the placeholder and title changes run on the
            // window's dispatcher even when this method is called from another thread.
            this.Invoke(() =>
                {
                    Utils45.LogStartBackgroundTask(this);

                    try
                    {
                        // Resetting the placeholders makes each screen rebuild its content on the
                        // next visit, so it reads from the new repository.
                        ResetPlaceholders();
                        SetTitle();
                        RefreshOverView();
                        SetDatabaseButtons();
                        // Bringing the software settings placeholder into view raises its
                        // RequestBringIntoView handler, which recreates that screen's content.
                        placeHolderSoftwareSettings.BringIntoView();

                    }
                    catch (Exception e)
                    {
                        // Errors during the UI reset are reported, and the remaining reset steps
                        // after the failing one are skipped.
                        Utils.HandleException(e);
                    }

                }
            );
        }
    }
}
