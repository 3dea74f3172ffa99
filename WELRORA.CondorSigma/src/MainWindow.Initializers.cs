/*
 * Wires the window's devices and services into the Tester and builds the screens that depend on
 * it. When the tester is plugged in, peripherals are configured, then every component is handed to
 * the Tester, and the Tester's UI elements are queued into placeholders on the window's
 * dispatcher. The same partial class also builds the title, the database buttons and the overview
 * tree, applies user units and authorisations, and disposes devices. It composes the MEF graph and
 * stores the resulting assembly lists in the PC configuration. Most UI and device steps catch
 * their own exceptions and pass them to Utils.HandleException, so one failing part does not stop
 * the steps after it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Data.SqlClient;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using StimulsoftReports;
using StimulsoftViewer;
using WELRORA.CondorSigma.Command;
using WELRORA.CondorSigma.Properties;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using System.Linq;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using WELRORA.SensorAssemblies;
using WELRORA.SharedClasses.Users;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// MainWindow of CondorSigma running in machine.
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator, IMEFCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, INotifyPropertyChanged
    {
        #region Methods: Constructors and initializers
        
        /// <summary>
        /// Hands the window's device and service fields to the Tester through its Inject methods,
        /// and does nothing when Tester is null. Many fields are passed by ref, so the Tester may
        /// replace the reference the window holds. Calls wrapped in their own try/catch report a
        /// failure and let the remaining injections run. An exception from an unwrapped call leaves
        /// the method and skips every injection after it.
        /// </summary>
        private void InjectInjectablesInTester()
        {
            if (Tester != null)
            {
                try
                {
                    // A failure to get or inject the composition container is caught here, so the
                    // device injections below still run.
                    var compositionContainer = Context.GetInstance().CompositionContainer;
                    Tester.InjectCompositionContainer(ref compositionContainer);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
                // These injections are unguarded and run in sequence. An exception in any of them
                // ends the method before the guarded optional devices further down are injected.
                Tester.Inject(ref _peripherals);
                Tester.Inject(ref systemStateManager);
                Tester.Inject(waferTable, cleanDebris, heatedCleaner, waferTableCleaner);
                Tester.Inject(waferPusher, airValves);
                Tester.InjectBuzzer(ref _buzzer);
                Tester.InjectBarcodeScanner(ref barcodeScanner);
                Tester.InjectMockLeadframeHandlingModule(ref mockLeadframeHandlingModule);
                Tester.InjectCameras(ref cameras);
                Tester.InjectTweezers(ref tweezerContainer, ref tweezers);

                try
                {
                    Tester.InjectDigitalIOExtensions(ref digitalIOExtensions);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                // A property cannot be passed by ref, so the value is copied into a local, passed
                // by ref and written back. This keeps any list the Tester substitutes.
                var analogOutputConsumers = AnalogOutputConsumers;
                Tester.InjectAnalogIOConsumers(ref analogOutputConsumers);
                AnalogOutputConsumers = analogOutputConsumers;

                // Same copy-in and copy-out pattern. The Tester gets the trigger only when one
                // exists, so a null trigger is never injected or written back.
                var externalInputTrigger = ExternalInputTrigger;
                if (ExternalInputTrigger != null)
                {
                    Tester.InjectExternalInputTrigger(ref externalInputTrigger);
                    ExternalInputTrigger = externalInputTrigger;
                }

                // Each optional device below is injected only when present, in its own try/catch,
                // so one failing module does not block the next one.
                if (simpleInlineMachine != null)
                {
                    try
                    {
                        Tester.InjectSimpleInlineMachine(ref simpleInlineMachine);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                if (stacklight != null)
                {
                    try
                    {
                        Tester.InjectStacklight(ref stacklight);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                if (remoteHost != null)
                {
                    try
                    {
                        Tester.InjectWaferloader(ref remoteHost);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                // Only one light curtain is handed over. With two or more registered, the first
                // that implements IMockLightCurtain is chosen; if none does, null is injected and
                // nothing is initialized. With exactly one, that one is used.
                if (_lightCurtains?.Any() == true)
                {
                    try
                    {
                        var lightCurtain = _lightCurtains.Count > 1 ?
                            _lightCurtains.FirstOrDefault(lc => lc is IMockLightCurtain) :
                            _lightCurtains.FirstOrDefault();

                        // The curtain is initialized with OnLightCurtainDetectionFailed as its
                        // callback before the Tester receives it.
                        lightCurtain?.Initialize(OnLightCurtainDetectionFailed);
                        Tester.InjectLightCurtain(ref lightCurtain);

                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                if (leadframeHandlingModule != null)
                {
                    try
                    {
                        Tester.InjectLeadframeHandlingModule(ref leadframeHandlingModule);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                if (leadframeLoader != null)
                {
                    try
                    {
                        Tester.InjectLeadframeLoader(ref leadframeLoader);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                if (clampableChuck != null)
                {
                    try
                    {
                        Tester.InjectClampableChuck(ref clampableChuck);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }

                Tester.InjectDoTriggers(ref doTriggers);
                Tester.InjectFocusAlgorithms(ref focusAlgorithms);

                // When the system state manager supplies a status-bar element, it is appended to
                // the list, and the list is created on first use. No duplicate check is made, so
                // each call adds it again.
                if (systemStateManager is IHasUIElementForStatusbar component)
                {
                    ComponentsWithStatusBar = ComponentsWithStatusBar ?? new List<IHasUIElementForStatusbar>();
                    ComponentsWithStatusBar.Add(component);
                }

                Tester.InjectComponentsWithStatusBar(ref _componentsWithStatusBar);

                Tester.InjectExternalMotionPlatform(ref externalMotionPlatform);
                // These four injections share one try block, so a failure in one skips the
                // injections after it in this block.
                try
                {
                    Tester.InjectSafetyControl(ref safetyControl);
                    Tester.InjectExternalTouchdownProvider(ref externalTouchdownProvider);
                    Tester.InjectSlowSpeedModeProvider(ref slowSpeedModeProvider);
                    Tester.InjectExternalProgressIndicator(ref externalProgressIndicator);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }

                try
                {
                    // The rotating table has its own try block, so a failure above does not
                    // prevent this injection.
                    Tester.InjectRotatingTable(ref rotatingTable);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Reacts to the tester being plugged in or out. On plug-in it configures the peripherals,
        /// injects all components and then queues construction of the Tester's UI. On unplug it
        /// only disables the service screen and leaves its content in place.
        /// </summary>
        private void TesterPluggInChanged(bool pluggedIn)
        {
            if (pluggedIn)
            {
                // With CancellationToken.None the peripheral configuration started here cannot be
                // cancelled.
                var cancellationToken = CancellationToken.None;
                if (Peripherals != null)
                {
                    // Distinct removes repeated references, so each peripheral is configured once
                    // even if it appears twice in Peripherals.
                    var peripherals = Peripherals.Distinct().ToList();
                    if (!peripherals.IsNullOrEmpty())
                    {
                        ConfigurePeripherals(peripherals, cancellationToken);

                        // When the Tester holds a peripheral configuration backup, IBackupHelper
                        // applies it to the same list after the regular configuration.
                        var backup = Tester.ConfigurationPeripherals;
                        if (backup != null)
                            IBackupHelper.ConfigurePeripherals(peripherals, backup, cancellationToken);
                    }
                }

                // Some injections in tester done:
                InjectInjectablesInTester();
                
                #region Tester state screen and options window show

                // The placeholder updates run inside QueueInvoke. Every step is caught, so a
                // failing Tester UI factory does not escape the queued callback.
                this.QueueInvoke(() =>
                {
                    try
                    {
                        // Save the tester...
                        try
                        {
                            // A failing save is reported on its own, so the placeholders below are
                            // still filled.
                            _repository?.TesterSave(Tester);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }

                        // fill UI like tester state and manual control with data from Tester DLL
                        if (placeHolderServiceScreen.Content == null)
                            placeHolderServiceScreen.Content = Tester.GetUIElementManualControl(this);

                        // The manual-control and optional-features elements are created only when
                        // their placeholder is empty, so they are kept across re-plugs. The state
                        // element on the next line is rebuilt on every plug-in with the current
                        // authorisations and machine parameters.
                        placeHolderServiceScreen.IsEnabled = true;
                       
                        placeHolderTesterState.Content = Tester.GetUIElementState(softwareAuthorisations, this, MachineParameters);

                        // Optional features page.
                        if (placeHolderOptionalFeatures.Content == null)
                            placeHolderOptionalFeatures.Content = Tester.GetUIElementOptionalFeatures();
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                });

                #endregion
            }
            else
            {
                this.QueueInvoke(() => placeHolderServiceScreen.IsEnabled = false);
            }
        }

        /// <summary>
        /// Runs only when the showRealTimeForceGraph setting is on. It creates a graph bound to the
        /// Tester, calls Init before GetRealTimeGraph, and places the result in its placeholder.
        /// The second argument is true when the window is at least 1450 wide.
        /// </summary>
        private void ShowRealTimeForceGraph()
        {
            if (Settings.Default.showRealTimeForceGraph)
            {
                try
                {
                    var realTimeGraph = new RealTimeGraph(Tester);
                    if (realTimeGraph != null)
                    {
                        realTimeGraph.Init();

                        placeHolderRealTimeGraph.Content = realTimeGraph.GetRealTimeGraph(
                            54,
                            ActualWidth >= 1450);     // to be determined an optimum size
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: a Tester exists, its message boxes are not
        /// minimized, this is not a secondary instance, and the Tester reports that parking makes
        /// sense. Each earlier check short-circuits to false.
        /// </summary>
        private bool MakesSenseToAskForParking()
        {
            if (Tester == null)
                return false;

            // When the Tester minimizes message boxes, the user is not asked about parking.
            if (Tester.MinimizeMessageBoxes)
                return false;

            // Three reasons not to do parking:
            // -> this is not the primary Condor instance
            if (Settings.Default.KillOtherInstances && UtilsProcesses.IsAnotherInstanceOfThisApplicationRunning())
                return false;

            // -> parking does not make sense in the current situation
            return Tester.ParkingMakesSense();
        }

        /// <summary>
        /// Closes every open application window except this one. Each Close is guarded, so a window
        /// that throws does not keep the rest from closing.
        /// </summary>
        private void CloseAllChildWindows()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window == this)
                    continue;

                try
                {
                    window.Close();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// First sets a default layout: Create and Connection Settings are visible and the others
        /// are hidden. The layout is then adjusted from the repository state. If the repository is
        /// available and its version matches but it is not yet populated, Delete, Backup, Restore
        /// and Populate are shown and Create is hidden. If it is available with a different
        /// version, Update is shown instead of Populate.
        /// </summary>
        private void SetDatabaseButtons()
        {
            // Create button always visible
            buttonCreateDatabase.Visibility = Visibility.Visible;

            // Make all other buttons invisible: the rest depends on the state of databse interaction.
            buttonPopulateDatabase.Visibility = Visibility.Collapsed;
            buttonDeleteDatabase.Visibility = Visibility.Collapsed;
            buttonUpdateDatabase.Visibility = Visibility.Collapsed;
            buttonBackupDatabase.Visibility = Visibility.Collapsed;
            buttonRestoreDatabase.Visibility = Visibility.Collapsed;
            // Connection settings stay reachable in every state, so the connection can be changed
            // even when the database is not available.
            buttonDatabaseConnectionSettings.Visibility = Visibility.Visible;

            // Determine whether database connection is possible.
            // If that's the case, then this is a version that can handle databases.
            try
            {
                // A null _repository counts as unavailable, because the null-conditional yields
                // null, which is not equal to true.
                if (_repository?.CheckIfAvailable() == true)
                {
                    // Database is available:
                    // then set database buttons appropriately.
                    buttonCreateDatabase.Visibility = Visibility.Collapsed;
                    buttonDeleteDatabase.Visibility = Visibility.Visible;
                    buttonBackupDatabase.Visibility = Visibility.Visible;
                    buttonRestoreDatabase.Visibility = Visibility.Visible;

                    // CheckVersion and HasBeenPopulated are only called once availability is
                    // confirmed.
                    if (_repository.CheckVersion())
                    {
                        // database and current condor version are matching.
                        if (!_repository.HasBeenPopulated())
                        {
                            buttonPopulateDatabase.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // There is a database available, but it needs to be updated.
                        buttonUpdateDatabase.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (System.Data.Entity.Core.EntityException ex)
            {
                // Entity exceptions from these checks are reported as the server possibly not
                // being installed. The buttons keep whatever visibility had been set before the
                // exception.
                Utils.ReportError(new CollectedDatabaseFunctionsException("SQL Server may not yet have been installed",
                    ApplicationErrorsDb.SqlServerNotInstalled, ex));
            }
            catch (System.Data.EntityException ex)
            {
                // The second handler catches the System.Data.EntityException type and reports it
                // with a distinct message.
                Utils.ReportError(new CollectedDatabaseFunctionsException("SQL Server may not yet have been installed (2)",
                    ApplicationErrorsDb.SqlServerNotInstalled, ex));
            }
        }

        private void SetTitle()
        {
            // Use full version notation in the title. The top-level window `this`
            // contains this property. In user controls, one may use the code
            // `Window.GetWindow(this)`, or handle the event `Loaded` to find the top-level
            // window.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            var windowTitle = new StringBuilder();
            windowTitle.AppendFormat("Condor Sigma {0}", entryAssembly.GetName().Version);

            if (Utils.IsRunningIn64BitMode())
            {
                windowTitle.AppendFormat("-64");
            }
            if (User != null)
            {
                windowTitle.AppendFormat(CultureInfo.InvariantCulture, " [{0}]", User.Name);
            }

            // Optionally also show the name of the currently selected method, and the lockdown message if such a message has been set.
            if (MachineParameters != null)
            {
                var currentlySelectedMethod = MachineParameters.CurrentlySelectedMethod;
                if (currentlySelectedMethod != null)
                {
                    windowTitle.AppendFormat(" - {0}", currentlySelectedMethod.Name);
                }
            }
            if (Tester != null)
            {
                ILockdown lockdown = Tester.Lockdown;
                if (lockdown != null)
                {
                    if (lockdown.LockdownEffective && lockdown.IndicateDueDateInTitle && lockdown.LockdownMessage != null)
                    {
                        windowTitle.AppendFormat(" ({0})", lockdown.LockdownMessage);
                    }
                }
            }

            // The string is built on the calling thread, but the Title property is assigned inside
            // QueueInvoke, with its own exception handling.
            this.QueueInvoke(() =>
            {
                try
                {
                    Title = windowTitle.ToString();
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Builds a tree with a single root node, PC, that collects overview elements. These come
        /// from the connected Tester, the export plugins, the peripherals (cameras and tweezers
        /// grouped), the repository and wire detection. Each contributor is caught on its own, so a
        /// failing one is left out and the rest still appear.
        /// </summary>
        private UIElement GetOverview()
        {
            var mainTreeView = new TreeView();

            {
                var pcTreeItem = new TreeViewItem { Header = "PC" };
                mainTreeView.Items.Add(pcTreeItem);

                // The Tester contributes its overview only while it is connected.
                if (Tester != null && Tester.IsConnected)
                {
                    pcTreeItem.Items.Add(Tester.GetOverView(this));
                }

                {
                    var customExportTreeItem = new TreeViewItem { Header = "Data export possibilities" };

                    // The exports node is added only when at least one export type is registered.
                    // It can still be empty if no export implements ISupportsGetOverView or every
                    // one returns null.
                    if (ExportTypesList != null && ExportTypesList.Count > 0)
                    {
                        var advancedExports = new TreeViewItem { Header = "Advanced automatic exports" };

                        foreach (ISPCDataExport customExport in ExportTypesList)
                        {
                            try
                            {
                                if (customExport is ISupportsGetOverView hasOverView)
                                {
                                    var uiElement = hasOverView.GetOverView(this);
                                    if (uiElement != null)
                                        advancedExports.Items.Add(uiElement);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing export is reported with its name in the message, and
                                // the loop goes on to the next export.
                                Utils.HandleException(new CondorSigmaException(
                                    $"Error retrieving overview of '{customExport}'", ApplicationErrors.ResourcesFillError, ex), false);
                            }
                        }

                        customExportTreeItem.Items.Add(advancedExports);
                    }

                    pcTreeItem.Items.Add(customExportTreeItem);
                }

                var camerasTreeItem = new TreeViewItem { Header = "Cameras" };
                var tweezersTreeItem = new TreeViewItem { Header = "Tweezers" };

                // Cameras and tweezers are collected under their own group nodes. Other
                // peripherals go straight under PC, before those group nodes. The camera check
                // comes first, so a peripheral that is both goes under Cameras.
                List<IPeripheral> peripheralList = Peripherals;
                if (peripheralList != null)
                {
                    foreach (var peripheral in peripheralList)
                    {
                        if (peripheral == null)
                            continue;

                        try
                        {
                            UIElement uiElement = peripheral.GetOverView(this);

                            if (peripheral is ICameraApi)
                            {
                                camerasTreeItem.Items.Add(uiElement);
                                continue;
                            }
                            if (peripheral is ITweezer)
                            {
                                tweezersTreeItem.Items.Add(uiElement);
                                continue;
                            }
                            pcTreeItem.Items.Add(uiElement);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    }
                }

                // Group nodes are attached only when they hold at least one element, so no empty
                // Cameras or Tweezers node appears.
                if (camerasTreeItem.Items.Count > 0)
                    pcTreeItem.Items.Add(camerasTreeItem);

                if (tweezersTreeItem.Items.Count > 0)
                    pcTreeItem.Items.Add(tweezersTreeItem);

                if (_repository != null)
                {
                    try
                    {
                        // Entity-layer errors are reported as database problems, and any other
                        // exception goes to HandleExpectedException.
                        pcTreeItem.Items.Add(_repository.GetOverView(this));
                    }
                    catch (System.Data.EntityException ex)
                    {
                        Utils.ReportError(new CollectedDatabaseFunctionsException("Database problem", ApplicationErrorsDb.SeeInnerException, ex));
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleExpectedException(ex, false, false);
                    }
                }

                if (WireDetect != null)
                {
                    try
                    {
                        // Wire detection is given the HalconDir machine parameter along with the
                        // window.
                        pcTreeItem.Items.Add(WireDetect.GetOverView(MachineParameters.HalconDir, this));
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                }
                pcTreeItem.IsExpanded = true;
            }
            return mainTreeView;
        }

        /// <summary>
        /// Applies the current user's unit settings and does nothing without a user or settings. It
        /// activates them for the Tester's current sensor assembly and the user's culture, syncs
        /// them to the repository, and then asks the tester state control to refresh its units.
        /// </summary>
        private void SetUserUnits()
        {
            User currentUser = MachineParameters.CurrentUser;
            if (currentUser != null)
            {
                UnitSettings unitSettings = currentUser.UserUnitSettings;
                if (unitSettings != null)
                {
                    if (Tester != null)
                    {
                        unitSettings.ActivateUnitSettings(Tester.CurrentlyActiveSensorAssembly, currentUser.Culture, true);
                    }

                    if (_repository != null)
                    {
                        try
                        {
                            _repository.SyncUserUnits(currentUser);
                        }
                        catch (DatabaseShouldBeUpgradedException ex)
                        {
                            // Only DatabaseShouldBeUpgradedException is handled here; any other
                            // exception from the sync leaves the method before the UI refresh is
                            // queued.
                            Utils.HandleExpectedException(ex, false, false);
                        }
                    }

                    this.QueueInvoke(() =>
                    {
                        try
                        {
                            // The refresh happens only if the state placeholder holds a control
                            // that implements IHasUnitsThatDependOnUserPreferences.
                            if (placeHolderTesterState.Content is IHasUnitsThatDependOnUserPreferences control)
                                control.ApplyUserUnits();
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts by hiding all authorisations and applying that to the UI, so a user whose group
        /// cannot be resolved keeps the hidden state. A user flagged IsWELRORAUser gets reset
        /// authorisations with their own operator level. Any other user gets authorisations through
        /// a database chain of user, then group, then group authorisations. The test screen is
        /// loaded only when one of these paths completes. Without a user, the main menu switches to
        /// Admin and the sub-info tab is deselected.
        /// </summary>
        private void SetUserAuthorisations()
        {
            User currentUser = MachineParameters.CurrentUser;
            softwareAuthorisations.HideSoftwareAuthorisations();
            SetUIElementsWithAuthorisations(softwareAuthorisations.Authorisations);

            if (currentUser != null)
            {
                if (currentUser.IsWELRORAUser)
                {
                    softwareAuthorisations.ResetSoftwareAuthorisations();
                    SetUIElementsWithAuthorisations(softwareAuthorisations.Authorisations);
                    softwareAuthorisations.Level = currentUser.OperatorLevel;

                    FirstLoadOfTestScreen();
                }
                else
                {
                    // If the user is not found by name, has no group number, or the group does not
                    // exist, nothing more is applied and the hidden state stays in place.
                    USER_Users userFromDatabase = _repository.TryGetUserFromUserName(currentUser.Name);
                    if (userFromDatabase != null)
                    {
                        if (userFromDatabase.USER_UserGroupNr.HasValue)
                        {
                            UGRP_UserGroups userGroup = _repository.TryGetUserGroupFromGroupNr(userFromDatabase.USER_UserGroupNr.Value);
                            if (userGroup != null)
                            {
                              //Retrieving authorization from database
                              var authorisations = _repository.GetUserGroupAuthorisations(userGroup);
                              // Stored group authorisations are merged into the software
                              // authorisations. When the group has none stored, defaults are reset
                              // and written for that group.
                              if (authorisations != null)
                              {
                                    softwareAuthorisations.SyncSoftwareAuthorisationsWithGroupAuthorisations(authorisations);
                              }
                              else
                              {
                                // This method also inserts the data!

                                softwareAuthorisations.ResetSoftwareAuthorisations();
                                _repository.SetUserGroupAuthorisations(userGroup, softwareAuthorisations);
                              }

                                // The operator level comes from the stored authorisations, or from
                                // the defaults just written when none were stored.
                                currentUser.OperatorLevel = authorisations != null ? authorisations.OperatorLevel : softwareAuthorisations.Level;

                                SetUIElementsWithAuthorisations(softwareAuthorisations.Authorisations);

                                FirstLoadOfTestScreen();
                            }
                        }
                    }
                }

                // Sub-info index 5 is the Admin tab, as in the other selections in this method.
                TabcontrolSubInfo.SelectedIndex = 5; // Admin.
            }
            else
            {
                MainTabControlMenu.SelectedIndex = 5; // Admin.
                TabcontrolSubInfo.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// When the Tester is connected, selects tab index 3 in both the SPC sub-tabs and the main
        /// menu, sets the sidebar text and shows the test screen. Otherwise it falls back to the
        /// Admin tab.
        /// </summary>
        private void FirstLoadOfTestScreen()
        {
            if (Tester != null && Tester.IsConnected)
            {
                TabcontrolSubSPC.SelectedIndex = 3;
                MainTabControlMenu.SelectedIndex = 3;
                SideBarText = WELRORA.CondorSigma.Resources.Test;
                BringTestScreenIntoView();
            }
            else
            {
                MainTabControlMenu.SelectedIndex = 5; // Admin.
            }
        }

        /// <summary>
        /// Rebuilds the whole overview tree on each call and wraps it in a new UserControlInfo,
        /// replacing the previous content.
        /// </summary>
        private void RefreshOverView()
        {
            try
            {
                placeHolderInfoTester.Content = new UserControlInfo(GetOverview());
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Pushes the current authorisations to the SPC model before the screen is shown. The test
        /// screen is created once, and only while its placeholder is visible. An existing screen is
        /// detached and reattached by setting the content to null and back to the same control.
        /// </summary>
        private void BringTestScreenIntoView()
        {
            SPCModel.SPCModel.SetTestScreenAuthorisations(softwareAuthorisations.Authorisations);
            if (placeHolderTestScreen.Content == null)
            {
                if (placeHolderTestScreen.Visibility == Visibility.Visible)
                {
                    placeHolderTestScreen.Content = SPCModel.SPCModel.GetTestScreen();
                }
            }
            else
            {
                var controlAutomation = placeHolderTestScreen.Content;
                placeHolderTestScreen.Content = null;
                placeHolderTestScreen.Content = controlAutomation;
            }
        }

        /// <summary>
        /// The GRR screen is always discarded. A new one is fetched only when its placeholder is
        /// visible, so a hidden placeholder is left empty.
        /// </summary>
        private void BringGRRScreenIntoView()
        {
            placeHolderGRRscreen.Content = null;
            if (placeHolderGRRscreen.Visibility == Visibility.Visible)
            {
                placeHolderGRRscreen.Content = SPCModel.SPCModel.GetGrrScreen();
            }
        }

        /// <summary>
        /// Creates the automation control lazily when its placeholder is visible. Its
        /// OnAutomationEditOrRun handler copies each reported value into OnAutomationScreen. Later
        /// visible calls only refresh its authorisations. A hidden placeholder discards the
        /// control, so the next visible call builds a new one with a fresh subscription.
        /// </summary>
        private void BringAutomationIntoView()
        {
            if (placeHolderAutomation.Visibility == Visibility.Visible)
            {
                if (placeHolderAutomation.Content == null)
                {
                    UserControlAutomation scriptControl = new UserControlAutomation(Tester, this, remoteHost, this);
                    scriptControl.OnAutomationEditOrRun += (sender, e) =>
                    {
                        OnAutomationScreen = e;
                    };
                    scriptControl.SetUIElementsWithAuthorisations(softwareAuthorisations.Authorisations);
                    placeHolderAutomation.Content = scriptControl;
                }
                else
                {
                    if (placeHolderAutomation.Content is
                        UserControlAutomation scriptControl)
                    {
                        scriptControl.SetUIElementsWithAuthorisations(softwareAuthorisations
                            .Authorisations);
                    }
                }
            }
            else
            {
                placeHolderAutomation.Content = null;
            }
        }
        
        /// <summary>
        /// Writes the error count and then each error to Trace. The {0,2} format right-aligns the
        /// index in two characters, so index 3 prints as " 3: ".
        /// </summary>
        private void LogErrorList()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "# of errors: {0}", Errors.Count));
            for (int i = 0; i < Errors.Count; ++i)
            {
                Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0,2}: {1}", i, Errors[i]));
            }
        }

        /// <summary>
        /// Gathers the IDisposable implementers among the Tester, the device factory, the
        /// peripherals, the DO triggers and the camera containers into one list. They are disposed
        /// through a single SafeDispose call. The fields are nulled only afterwards, so the
        /// references are still valid while disposal runs.
        /// </summary>
        private void DisposeDevices()
        {
            var listWithDisposablesTobeDisposed = new List<IDisposable>();

            //  Dispose losse onderdelen:
            listWithDisposablesTobeDisposed.AddRange(
                Utils.GetInterfaceImplementers<IDisposable>(new object[] { Tester, pluggableDeviceFactory }));

            listWithDisposablesTobeDisposed.AddRange(
                Utils.GetInterfaceImplementers<IDisposable>(Peripherals));

            listWithDisposablesTobeDisposed.AddRange(
                Utils.GetInterfaceImplementers<IDisposable>(doTriggers));

            listWithDisposablesTobeDisposed.AddRange(Utils.GetInterfaceImplementers<IDisposable>(cameraContainers));

            Utils.SafeDispose(listWithDisposablesTobeDisposed);

            // Now all devices can be nulled...
            Tester = null;
            pluggableDeviceFactory = null;

            barcodeScanner = null;
            mockLeadframeHandlingModule = null;
            simpleInlineMachine = null;
            remoteHost = null;
            LookupMethodNameService = null;
            lookupRecipeNameService = null;
            rotatingTable = null;
            leadframeLoader = null;
            leadframeHandlingModule = null;
            loadport = null;
            externalMotionPlatform = null; 
            stackLight = null;
            safetyControl = null;
            externalTouchdownProvider = null;
            slowSpeedModeProvider = null;
            externalProgressIndicator = null;
            digitalIOExtensions = null;
            doTriggers = null;
        }
        
        /// <summary>
        /// Creates the timer on first use; its callback clears TextualState. Each call restarts the
        /// countdown, and the infinite period makes it fire once. For example, a call at 0 s with 5
        /// s and another at 3 s with 5 s clear the text at 8 s.
        /// </summary>
        private void ResetTextualStateTimer(TimeSpan dueTime)
        {
            if (textualStateTimer == null)
            {
                //instantiate timer for automatic clear of textual state
                textualStateTimer = new Timer((o) =>
                {
                    try
                    {
                        TextualState = String.Empty;
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                });
            }
            //start (or restart) timer
            textualStateTimer.Change(dueTime, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Explicit interface implementation. It passes the configured optional MEF assemblies by
        /// ref, so the composition can update that list, and receives the fixed list as an out
        /// value. Both lists are written back into the configuration, which is then stored.
        /// </summary>
        void IMEFCompositionRoot.ComposeMEFGraph(CancellationToken cancellationToken)
        {
            PCConfig config = MachineParameters.Config;
            List<SelectableMEFAssemblyNameAndPath> mefAssembliesOptional = GetMEFAssembliesOptional();
            List<MEFAssemblyNameAndPath> mefAssembliesFixed;
            // RunningFromDevelopmentEnvironment is passed through, so composition can depend on
            // whether the application is running from the development environment.
            LocalMEFUtils.ComposeMEFGraph(RunningFromDevelopmentEnvironment, out mefAssembliesFixed, ref mefAssembliesOptional, cancellationToken);
            config.MEFAssembliesFixed = mefAssembliesFixed;
            config.MEFAssembliesOptional = mefAssembliesOptional;
            config.Store();
        }

        #endregion

        /// <summary>
        /// Returns the configuration's own list reference, so changes made through ComposeMEFGraph
        /// go into the same list object.
        /// </summary>
        private List<SelectableMEFAssemblyNameAndPath> GetMEFAssembliesOptional()
        {
            return MachineParameters.Config.MEFAssembliesOptional;
        }
    }
}
