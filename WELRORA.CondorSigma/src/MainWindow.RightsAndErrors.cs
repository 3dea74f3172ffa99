/*
 * Handles three jobs for the main window: clearing the view placeholders, building the user-rights
 * list, and turning reported exceptions into entries in the error lists, the status bar and the
 * error log file. Exceptions enter through Utils_ApplicationExceptionOccurred and go to
 * HandleException, which builds a BaseError. Application exceptions then pass through
 * HandleApplicationException, which asks DetermineErrorHandlingParameters how to treat them; that
 * method may use an override table it loads from ErrorOverrides.xml at most once. AddError queues
 * the insertion into the chosen list. For rights, QueryUserControlsforUserRights replaces the
 * contents of softwareAuthorisations with the window's own entries plus those reported by other
 * controls. Camera discovery, background saving of the tester configuration and a text summary of
 * the application settings are also here.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Input;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SensorAssemblies;
using WELRORA.SPCModel;
using WELRORA.CondorSigma.Properties;
using WELRORA.QueryModel;
using WELRORA.WafermapBitmapManipulation;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses.Users;
using Settings = WELRORA.CondorSigma.Properties.Settings;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma
{
    /// <summary>
    ///     MainWindow class
    ///     Main view
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator,
        IMEFCompositionRoot, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Resets all placeholders so that no windows are displayed and prepared to unsubscribe all UI parts from events
        /// that will be subscribed again in a subsequent step calling some OnShow methods.
        /// The content of this window should be empty afterwards (except for the MainMenu).
        /// </summary>
        private void ResetPlaceholders()
        {
            // Each placeholder is cleared by name. A placeholder added to the window must also be
            // added to this list, or its previous view stays in place after a reset.
            groupSoftwareSettings.Content = null;
            placeHolderUsersScreen.Content = null;
            placeHolderUserGroupsScreen.Content = null;
            placeHolderTesterSetup.Content = null;
            placeHolderMUSetup.Content = null;
            placeHolderCalibration.Content = null;
            placeHolderGRRscreen.Content = null;
            placeHolderResultcodeGroup.Content = null;
            placeHolderMethodGroups.Content = null;
            placeholderMethods.Content = null;
            placeholderForms.Content = null;
            placeholderSPCDataExport.Content = null;
            placeHolderTestScreen.Content = null;
            placeholderQueryScreen.Content = null;
            placeHolderAutomation.Content = null;
            placeHolderAutomationUnderRemoteControl.Content = null;
            placeHolderInfoTester.Content = null;
            placeHolderOptionalFeatures.Content = null;
            placeHolderServiceScreen.Content = null;
        }

        /// <summary>
        /// True when there are new errors and the current user is a service user.
        /// </summary>
        /// <param name="nrOfNewErrors"></param>
        /// <param name="isWelroraUser"></param>
        /// <returns></returns>
        private static bool EvaluateShowErrorInfoIcon(int nrOfNewErrors, bool isWelroraUser)
        {
            // Both conditions must hold. For example, 3 new errors with isWelroraUser false gives
            // false, and 0 new errors with isWelroraUser true also gives false. Any non-zero count
            // counts as new, including a negative one.
            if (nrOfNewErrors != 0 & isWelroraUser)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Obtain all the cameras from all ICameraContainers
        /// </summary>
        /// <returns></returns>
        private List<ICameraApi> FindCameras()
        {
            // A null container list gives null, not an empty list, so callers must check for null.
            if (cameraContainers == null)
            {
                return null;
            }
            // The list is created only when some container returns a non-null list. The result is
            // therefore null when every container returns null, but it is an empty list when a
            // container returns an empty, non-null list.
            List<ICameraApi> cameras = null;
            foreach (ICameraContainer container in cameraContainers)
            {
                // Mock containers are initialized before GetAllCameras is called so that they have
                // cameras to offer. This happens again on every call to FindCameras.
                var mockCameraContainer = container as WELRORA.Mock.Camera.IMockCameraContainer;
                if (mockCameraContainer != null)
                {
                    mockCameraContainer.InitializeMockCameraContainer();
                }

                var offeredCameras = container.GetAllCameras();
                if (offeredCameras != null)
                {
                    // Logs the count for each container so the trace shows which container
                    // supplied which cameras.
                    Trace.WriteLine(string.Format("{0} cameras registered with '{1}'", offeredCameras.Count, container.GetType().Name));
                    if (cameras == null)
                    {
                        cameras = new List<ICameraApi>();
                    }
                    // Cameras are appended in the order the containers are enumerated. The same
                    // camera offered by two containers is added twice.
                    cameras.AddRange(offeredCameras);
                }
                else
                {
                    Trace.WriteLine(string.Format("No cameras registered with '{0}'", container.GetType().Name));
                }
            }
            // The final trace line separates the case where no container offered any list from the
            // case where the cameras were found.
            if (cameras == null)
            {
                Trace.WriteLine("No cameras found");
            }
            else
            {
                Trace.WriteLine(string.Format("{0} cameras found", cameras.Count));
            }
            return cameras;
        }

        /// <summary>
        /// Called by instruments that store their settings externally (not in our database) when they are created
        /// and change their settings. Then this method stores the tester configuration in a background task
        /// to make sure the new settings are contained in the last created backup file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="a"></param>
        private void PeripheralWithExternallyStoredConfiguration_SaveConfigurationRequested(object sender, SaveConfigurationRequestEventArgs a)
        {
            // The save runs on a long-running task on the default scheduler, so the handler
            // returns to the peripheral raising the event at once, before the configuration is
            // stored. The task is never awaited, so exceptions are caught inside it and passed to
            // Utils.HandleException to make sure they are still reported.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask();
                try
                {
                    // Stores the whole tester configuration, not only the settings of the
                    // peripheral that raised the event.
                    Tester.StoreConfiguration();
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            },
            CancellationToken.None,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
        }

        /// <summary>
        /// Builds a multi-line text of the application settings, one name and value pair per line,
        /// read from Settings.Default. It also has a side effect: when StartupAsWelroraUser is set,
        /// it reports a severe resolvable error whose resolve callback clears that setting in
        /// memory.
        /// </summary>
        private static string GetAppConfig()
        {
            Settings settings = Settings.Default;
            // The error is reported before the summary is built. The summary therefore still shows
            // StartupAsWelroraUser as True, because the callback that clears it runs only when the
            // error is resolved later.
            if (settings.StartupAsWelroraUser)
            {
                Utils.ReportError(new ResolvableException("The 'startup as welrora user' option is enabled", ResolvableExceptionErrors.SEVERE,
                    parent => {
                        // The callback changes Settings.Default, not the local snapshot. The
                        // callback itself does not call Save.
                        Settings.Default.StartupAsWelroraUser = false;
                        return true;
                    }));
            }

            // Names are left-aligned to 51 characters so the values line up in a column;
            // subOptionFormat indents sub-options by two spaces and keeps the same column, because
            // 2 + 49 = 51.
            string nameValueFormat = "{0,-51}: {1}";
            // Same column layout, but the value is wrapped in single quotes. It is used for text
            // values such as directories, report names and selections, so that leading or trailing
            // spaces stay visible.
            string nameQuotedValueFormat = "{0,-51}: '{1}'";
            string subOptionFormat = "  {0,-49}: {1}";
            // Lines are appended in a fixed order, each ending with Environment.NewLine.
            StringBuilder settingsSummary = new StringBuilder();
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ExportSPC", settings.ExportSPC));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "AutomationTestTimeout", settings.AutomationTestTimeout));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ForceLogin", settings.ForceLogin));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "showRealTimeForceGraph", settings.showRealTimeForceGraph));
            // An empty line separates the first four settings from the rest of the summary.
            settingsSummary.AppendLine("");
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "LastBackupDirectory", settings.LastBackupDirectory));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LogThreadStates", settings.LogThreadStates));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "StartupAsWelroraUser", settings.StartupAsWelroraUser));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "EnableMethodGroups", settings.EnableMethodGroups));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "Nrofrecords", settings.Nrofrecords));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LimitNrofrecords", settings.LimitNrofrecords));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "TakePictureOfAllMeasurements", settings.TakePictureOfAllMeasurements));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "TakePictureOfFailedMeasurements", settings.TakePictureOfFailedMeasurements));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "RecordVideoOfEachTest", settings.RecordVideoOfEachTest));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "CompressMeasurementFiles", settings.CompressMeasurementFiles));
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "LastAutomationSelected", settings.LastAutomationSelected));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "DisableFilterMethodsOnSensor", settings.DisableFilterMethodsOnSensor));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "FormSelectsMethod", settings.FormSelectsMethod));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ActivateUnitTest", settings.ActivateUnitTest));
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "MeasurementsReportName", settings.MeasurementsReportName));
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "CalibrationReportName", settings.CalibrationReportName));
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "GRRReportName", settings.GRRReportName));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "BreakValueExternalTrigger", settings.BreakValueExternalTrigger));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "EnableExternalTrigger", settings.EnableExternalTrigger));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ResetErrorMessagesOnStatusBar", settings.ResetErrorMessagesOnStatusBar));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "KillOtherInstances", settings.KillOtherInstances));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ShowAxisChoiceForHysteresisGraph", settings.ShowAxisChoiceForHysteresisGraph));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInBarcodeScanners", settings.LookForExtensionsInBarcodeScanners));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInWaferLoaders", settings.LookForExtensionsInWaferLoaders));
            // The wafer loader sub-options are printed only when their parent flag is on. They are
            // indented under the parent, for example "  WaferLoaderRorze" aligned in the same
            // value column.
            if(settings.LookForExtensionsInWaferLoaders)
            {
                settingsSummary.AppendLine(string.Format(subOptionFormat, "WaferLoaderRorze", settings.WaferLoaderRorze));
                settingsSummary.AppendLine(string.Format(subOptionFormat, "WaferLoaderWafTech", settings.WaferLoaderWafTech));
                settingsSummary.AppendLine(string.Format(subOptionFormat, "ExtensionSecsGemHost", settings.ExtensionSecsGemHost));
            }
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInLeadframeLoaders", settings.LookForExtensionsInLeadframeLoaders));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInLeadframeIndexerWithEvnofen", settings.LookForExtensionsInLeadframeIndexerWithEvnofen));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsLookupRecipeName", settings.LookForExtensionsLookupRecipeName));
            // The recipe-name lookup sub-options are printed only when
            // LookForExtensionsLookupRecipeName is true, in the same indented form.
            if(settings.LookForExtensionsLookupRecipeName)
            {
                settingsSummary.AppendLine(string.Format(subOptionFormat, "LookForExtensionsInBarcodeToAutomationNameService", settings.LookForExtensionsInBarcodeToAutomationNameService));
                settingsSummary.AppendLine(string.Format(subOptionFormat, "LookForExtensionsInGetRecipeNamePTI", settings.LookForExtensionsInGetRecipeNamePTI));
            }
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInIOExtensions", settings.LookForExtensionsInIOExtensions));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInvEye", settings.LookForExtensionsInvEye));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInuEye", settings.LookForExtensionsInuEye));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForSPCExportExtensions", settings.LookForSPCExportExtensions));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "EnablePatternRecognitionWithHalcon", settings.EnablePatternRecognitionWithHalcon));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInCustomerSpecific", settings.LookForExtensionsInCustomerSpecific));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInDoTriggerExternalApplication", settings.LookForExtensionsInDoTriggerExternalApplication));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LookForExtensionsInTriggerVeddacCam", settings.LookForExtensionsInTriggerVeddacCam));
            // Each line takes the label in its first argument and the value in its second
            // argument, so the label and the printed value come from separate expressions.
            settingsSummary.AppendLine(string.Format(nameValueFormat, "PressingTestButtonWhileTestingImpliesAbort", settings.showRealTimeForceGraph));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "LimitNrSamples", settings.LimitNrSamples));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "NrSamples", settings.NrSamples));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "IsPictureFormatPng", settings.IsPictureFormatPng));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "JpegQuality", settings.JpegQuality));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ReverseXForRelativeMoves", settings.ReverseXForRelativeMoves));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ReverseYForRelativeMoves", settings.ReverseYForRelativeMoves));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "QuickGrading", settings.QuickGrading));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "AlwaysRetainLatestFormEntries", settings.AlwaysRetainLatestFormEntries));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "WhileRunningAutomationUpdateGraphs", settings.WhileRunningAutomationUpdateGraphs));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "WhileRunningAutomationMonitorFiducialRecognition", settings.WhileRunningAutomationMonitorFiducialRecognition));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "ContinueRepetitionTestWhenAborted", settings.ContinueRepetitionTestWhenAborted));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "FilterOnUserGroup", settings.FilterOnUserGroup));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "QueryMaxRecords", settings.QueryMaxRecords));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "JpegQuality", settings.JpegQuality));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "IsPictureFormatPng", settings.IsPictureFormatPng));
            settingsSummary.AppendLine(string.Format(nameQuotedValueFormat, "SelectedAlgorithmToDetermineConcentricityCorrectionParameter", settings.SelectedAlgorithmToDetermineConcentricityCorrectionParameter));
            settingsSummary.AppendLine(string.Format(nameValueFormat, "WarningPixelClockReductionHasBeenDisplayed", settings.WarningPixelClockReductionHasBeenDisplayed));
            return settingsSummary.ToString();
        }

        /// <summary>
        /// Query the user controls for their user rights (if they implement IUserControlWithAuthorisations)
        /// </summary>
        private void QueryUserControlsforUserRights()
        {
            // Collects the authorisations first and then clears the old set. If
            // GetUIElementsWithAuthorisations throws while collecting, ClearAuthorisations is not
            // reached and the previous rights stay in place.
            Utils45.LogFunctionCall(this);
            var allUserControlsWithUserRights = GetAllUIElementsWithAthorizations();
            // Clearing before adding means that a second call replaces the earlier entries instead
            // of adding to them.
            softwareAuthorisations.ClearAuthorisations();
            softwareAuthorisations.AddUserControlAuthorisations(allUserControlsWithUserRights);
        }

        /// <summary>
        /// Collects all user rights from the UIElements and the custom defined features of the UIelements
        /// </summary>
        /// <returns></returns>
        private List<UIAuthorisation> GetAllUIElementsWithAthorizations()
        {
            // Starts from this window's own list and appends each other control's list to it. An
            // exception from one control is handed to Utils.HandleException and that control is
            // skipped, so the remaining controls still contribute.
            List<UIAuthorisation> uiElements = GetUIElementsWithAuthorisations();
            foreach (IUserControlWithAuthorisations userControlWithAuthorisations in GetUserControlsWithAuthorisations())
            {
                try
                {
                    uiElements.AddRange(userControlWithAuthorisations.GetUIElementsWithAuthorisations());
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            return uiElements;
        }

        /// <summary>
        /// Get the user controls that are not collected from the ui tree
        /// We use a method instead of a property because we don't know when to add the testscreen and possible other controls
        /// </summary>
        /// <returns></returns>
        private List<IUserControlWithAuthorisations> GetUserControlsWithAuthorisations()
        {
            // Fresh instances of UserControlAutomation and WindowGrading are built on every call
            // only so their authorisation lists can be read.
            List<IUserControlWithAuthorisations> userControlsWithAuthorisations = new List<IUserControlWithAuthorisations>();
            userControlsWithAuthorisations.AddRange(new IUserControlWithAuthorisations[] {
                new UserControlAutomation(),
                new WindowGrading(),
            });
            // The tester's controls are added only once Tester is set. Before that, only the two
            // fixed controls are included.
            if (Tester != null) userControlsWithAuthorisations.AddRange(Tester.GetUserControlsWithAuthorisations());
            return userControlsWithAuthorisations;
        }

        /// <summary>
        /// Get the UIAuthorisations from the UIElements in this control
        /// </summary>
        /// <returns></returns>
        public List<UIAuthorisation> GetUIElementsWithAuthorisations()
        {
            // Every entry has ControlName as its owner and ties one element name to a menu group
            // label, the element's type name, a display label and a tab item. The four main menu
            // entries come first, followed by the sub-tab placeholders grouped by menu.
            List<UIAuthorisation> uiAuthorizationList = new List<UIAuthorisation>
            {
                new UIAuthorisation(
                    ControlName,
                    mainmenuSettings.Name,
                    CondorSigma.Resources.MainMenuControlName,
                    mainmenuSettings.GetType().Name,
                    CondorSigma.Resources.Software_and_User_settings,
                    MainTabitemSoftware),
                new UIAuthorisation(
                    ControlName,
                    mainmenuTestSettings.Name,
                    CondorSigma.Resources.MainMenuControlName,
                    mainmenuTestSettings.GetType().Name,
                    CondorSigma.Resources.Tester_and_measurement_unit_settings,
                    MainTabitemTester),
                new UIAuthorisation(
                    ControlName,
                    mainmenuSPCSettings.Name,
                    CondorSigma.Resources.MainMenuControlName,
                    mainmenuSPCSettings.GetType().Name,
                    CondorSigma.Resources.SPC_settings,
                    MainTabitemPreparetest),
                new UIAuthorisation(
                    ControlName,
                    mainMenuAutomation.Name,
                    CondorSigma.Resources.MainMenuControlName,
                    mainMenuAutomation.GetType().Name,
                    CondorSigma.Resources.Automation,
                    MainTabitemAutomation),
                new UIAuthorisation(
                    ControlName,
                    placeHolderSoftwareSettings.Name,
                    CondorSigma.Resources.SubMenuSettingsControlName,
                    placeHolderSoftwareSettings.GetType().Name,
                    CondorSigma.Resources.Software_settings,
                    SubTabitemSoftware),
                new UIAuthorisation(
                    ControlName,
                    placeHolderUsersScreen.Name,
                    CondorSigma.Resources.SubMenuSettingsControlName,
                    placeHolderUsersScreen.GetType().Name,
                    CondorSigma.Resources.User_settings,
                    SubTabitemUsers),
                new UIAuthorisation(
                    ControlName,
                    placeHolderUserGroupsScreen.Name,
                    CondorSigma.Resources.SubMenuSettingsControlName,
                    placeHolderUserGroupsScreen.GetType().Name,
                    CondorSigma.Resources.User_group_settings,
                    SubTabitemUserGroups),
                new UIAuthorisation(
                    ControlName,
                    placeHolderTesterSetup.Name,
                    CondorSigma.Resources.SubMenuMachineControlName,
                    placeHolderTesterSetup.GetType().Name,
                    CondorSigma.Resources.Tester_settings,
                    SubTabitemTesters),
                new UIAuthorisation(
                    ControlName,
                    placeHolderMUSetup.Name,
                    CondorSigma.Resources.SubMenuMachineControlName,
                    placeHolderMUSetup.GetType().Name,
                    CondorSigma.Resources.Measurement_unit_settings,
                    SubTabitemMU),
                new UIAuthorisation(
                    ControlName,
                    placeHolderCalibration.Name,
                    CondorSigma.Resources.SubMenuMachineControlName,
                    placeHolderCalibration.GetType().Name,
                    CondorSigma.Resources.Sensor_calibration,
                    SubTabitemCalibration),
                new UIAuthorisation(
                    ControlName,
                    placeHolderGRRscreen.Name,
                    CondorSigma.Resources.SubMenuMachineControlName,
                    placeHolderGRRscreen.GetType().Name,
                    CondorSigma.Resources.Test_GRR_and_query_screen_with_SPC,
                    SubTabitemGRR),
                new UIAuthorisation(
                    ControlName,
                    placeHolderResultcodeGroup.Name,
                    CondorSigma.Resources.SubMenuSPCSettingsControlName,
                    placeHolderResultcodeGroup.GetType().Name,
                    CondorSigma.Resources.Resultcode_groups_and_resultcodes,
                    SubTabitemResultcodes),
                new UIAuthorisation(
                    ControlName,
                    placeHolderMethodGroups.Name,
                    CondorSigma.Resources.SubMenuSPCSettingsControlName,
                    placeHolderMethodGroups.GetType().Name,
                    CondorSigma.Resources.Method_groups,
                    SubTabMethodGroups),
                new UIAuthorisation(
                    ControlName,
                    placeholderMethods.Name,
                    CondorSigma.Resources.SubMenuSPCSettingsControlName,
                    placeholderMethods.GetType().Name,
                    CondorSigma.Resources.Methods_and_method_settings,
                    SubTabitemMethods),
                new UIAuthorisation(
                    ControlName,
                    placeholderForms.Name,
                    CondorSigma.Resources.SubMenuSPCSettingsControlName,
                    placeholderForms.GetType().Name,
                    CondorSigma.Resources.Forms_and_fields,
                    SubTabitemForms),
                new UIAuthorisation(
                    ControlName,
                    placeholderSPCDataExport.Name,
                    CondorSigma.Resources.SubMenuSPCSettingsControlName,
                    placeholderSPCDataExport.GetType().Name,
                    CondorSigma.Resources.Automatic_SPC_export_settings,
                    SubTabitemsSPCExport),
                new UIAuthorisation(
                    ControlName,
                    placeHolderTestScreen.Name,
                    CondorSigma.Resources.SubmenuSPCControlName,
                    placeHolderTestScreen.GetType().Name,
                    CondorSigma.Resources.Test_and_SPC,
                    SubTabitemSPCTest),
                new UIAuthorisation(
                    ControlName,
                    placeholderQueryScreen.Name,
                    CondorSigma.Resources.SubmenuSPCControlName,
                    placeholderQueryScreen.GetType().Name,
                    CondorSigma.Resources.Queries,
                    SubTabitemQuery)
            };
            // Query-screen rights are added only when the query model service exists. Without it,
            // the only query entry is the placeholderQueryScreen one above.
            if(_spcQueryModelService!=null)
            {
                uiAuthorizationList.AddRange(_spcQueryModelService.GetQueryScreenAuthorisations());
            }
            // The test-screen and method-screen rights come from static members of SPCModel, so
            // they are added whatever the state of this window.
            uiAuthorizationList.AddRange(SPCModel.SPCModel.GetTestScreenAuthorisations());
            uiAuthorizationList.AddRange(SPCModel.SPCModel.GetMethodScreenAuthorisations());
            // When method groups are disabled, the entry whose UAName equals the method-groups
            // placeholder name is removed so that this right is not offered. Find returns only the
            // first match, so at most one entry is removed.
            if (!MachineParameters.EnableMethodGroups)
            {
                var methodAuthorisation = uiAuthorizationList.Find(a => a.UAName == placeHolderMethodGroups.Name);
                if (methodAuthorisation != null)
                {
                    uiAuthorizationList.Remove(methodAuthorisation);
                }
            }
            return uiAuthorizationList;
        }

        /// <summary>
        /// Sets the menu-items visible depending on the user right
        /// </summary>
        /// <param name="uiAuthorizations">The ui authorizations.</param>
        private void SetUIElementsWithAuthorisations(IEnumerable<UIAuthorisation> uiAuthorizations)
        {
            // Delegates to the static helper with this window as the root in which the named
            // elements are looked up.
            UIAuthorisation.SetUIElementsWithAuthorisations(this, uiAuthorizations);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the MachineParameters control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void MachineParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of CurrentlySelectedMethod refreshes the title. Every other property
            // name is ignored.
            switch (e.PropertyName)
            {                      
                case "CurrentlySelectedMethod":
                    SetTitle();
                    break;
            }
        }

        /// <summary>
        /// Key down handler; no keys are handled here.
        /// </summary>
        private void KeyDownCatcher(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Handles the ProgressChanged event of the Utils control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void Utils_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A UserState that is not a string becomes null.
            string userState = e.UserState as string;
            // Only the start and end of progress are traced, and only when there is text. For
            // example, 100% with "Done" gives "Status [100%]: 'Done'", where {0,3} pads the
            // percentage to three characters, so 0 becomes "  0".
            if (e.ProgressPercentage == 0 || e.ProgressPercentage == 100)
            {
                if (!string.IsNullOrEmpty(userState))
                {
                    Trace.WriteLine(string.Format("Status [{0,3}%]: '{1}'", e.ProgressPercentage, userState));
                }
            }
            // Every progress report, including intermediate ones and those without text, replaces
            // the status text and restarts a 30-second timer for it.
            TextualState = userState;
            TextualStateType = TextualStateType.Message;
            ResetTextualStateTimer(TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Called by HandleException - determines how the incoming errors are handled,
        /// based on white lists and configuration. Extracted to be better accessible to unit test.
        /// </summary>
        /// <param name="ex">Incoming exception.</param>
        /// <param name="accumulateErrors">Sets whether identical errors shall be accumulated.</param>
        /// <param name="errorSeverity">Determines the state of the global error indicator.</param>
        /// <param name="showInMessageBox">Shall the error be displayed in the error log window?</param>
        /// <param name="soundBuzzer">Triggers alarm sound.</param>
        /// <param name="StacklightState">Optional stack light state to show alarms even when user is far away.</param>
        private void DetermineErrorHandlingParameters(WELRORAApplicationException ex,
            out bool accumulateErrors,
            out ErrorSeverity errorSeverity,
            out bool showInMessageBox,
            out bool soundBuzzer,
            out IStacklightState StacklightState)
        {
            // The override file is read at most once per window. The flag is set before the read,
            // so a missing or unreadable file is not tried again on every error, and later edits
            // to the file are not picked up.
            if (lookupTableErrorOverrides == null && !errorOverridesReadAttemptedOnce)
            {
                errorOverridesReadAttemptedOnce = true;
                string ErrorOverridesConfigFilepath = Path.Combine(Utils.BaseDir, "ErrorOverrides.xml");
                if (File.Exists(ErrorOverridesConfigFilepath))
                {
                    try
                    {
                        lookupTableErrorOverrides = ErrorOverrides.ReadConfigFile(ErrorOverridesConfigFilepath);
                    }
                    catch (Exception exc)
                    {
                        // A failed read is only traced. The table stays null and every exception
                        // then uses its own settings.
                        Trace.WriteLine(Utils.DescribeException(exc));
                    }
                }
            }

            ErrorOverrides errorOverrideConfig = null;
            if (lookupTableErrorOverrides != null)
            {
                // The lookup uses the exception's combined error number. A number not in the table
                // leaves errorOverrideConfig null.
                lookupTableErrorOverrides.TryGetValue(ex.CombinedErrorNumber, out errorOverrideConfig);
            }

            // Only distinguishable exceptions can be accumulated or overridden. Other exceptions
            // never accumulate and always use their own settings, even if the table holds an entry
            // for their number.
            if (ex.IsDistinguishable)
            {
                // Accumulation always comes from the exception itself. An override entry changes
                // severity, message box, buzzer and stack light, but not accumulation.
                accumulateErrors = ex.Accumulate;
                if (errorOverrideConfig == null)
                {
                    errorSeverity = ex.ErrorSeverity;
                    showInMessageBox = ex.ShowInMessageBox;
                    soundBuzzer = ex.SoundBuzzer;
                    // Without an override there is no stack light state. Only an override entry
                    // can drive the stack light.
                    StacklightState = null;
                }
                else
                {
                    errorSeverity = errorOverrideConfig.ErrorSeverity;
                    showInMessageBox = errorOverrideConfig.ShowInMessageBox;
                    soundBuzzer = errorOverrideConfig.SoundBuzzer;
                    StacklightState = errorOverrideConfig.StacklightState;
                }
            }
            else
            {
                accumulateErrors = false;
                errorSeverity = ex.ErrorSeverity;
                showInMessageBox = ex.ShowInMessageBox;
                soundBuzzer = ex.SoundBuzzer;
                StacklightState = null;
            }
        }

        /// <summary>
        /// Stores an application exception as a BaseError in the resolvable or the ordinary error
        /// list, using the parameters DetermineErrorHandlingParameters chooses. It then alerts the
        /// user by buzzer window or message window and optionally sets the stack light.
        /// </summary>
        private void HandleApplicationException(WELRORAApplicationException ex, BaseError baseError)
        {
            baseError.CombinedErrorNumber = ex.CombinedErrorNumber;

            bool accumulateErrors;
            WELRORA.UtilsManaged.ErrorSeverity errorSeverity;
            bool showInMessageBox;
            bool soundBuzzer;
            IStacklightState StacklightState;

            DetermineErrorHandlingParameters(ex, out accumulateErrors, out errorSeverity, out showInMessageBox, out soundBuzzer, out StacklightState);

            // The severity stored on the error may come from the override table rather than from
            // the exception.
            baseError.ErrorSeverity = errorSeverity;
            // Resolvable and ordinary errors are kept in separate lists, each with its own lock.
            // The matching counter is set to the count that AddError returns.
            if (ex is ResolvableException)
            {
                lock (syncObjectResolvableErrors)
                {
                    NrOfResolvableErrors = AddError(ResolvableErrors, baseError, accumulateErrors);
                }
            }
            else
            {
                lock (syncObjectErrors)
                {
                    NrOfErrors = AddError(Errors, baseError, accumulateErrors);
                }
            }

            // The buzzer takes priority. When the buzzer window is shown, the message window is
            // not, even if showInMessageBox is true. When a buzzer is requested but Buzzer is
            // null, the message window is used if showInMessageBox is true.
            if (soundBuzzer && Buzzer != null)
            {
                ShowBuzzerWindow(ex.Message);
            }
            else if (showInMessageBox)
            {
                ShowMessagesWindow();
            }
            if (StacklightState != null)
            {
                // When there is no stack light, the requested state is dropped.
                stackLight?.SetState(StacklightState);
            }
        }

        /// <summary>
        /// Called by HandleException, adds an error unless an equal error is accumulated.
        /// Note that monitors must be acquired outside this function.
        /// </summary>
        /// <param name="errorCollection"></param>
        /// <param name="baseError"></param>
        /// <param name="accumulate"></param>
        /// <returns>Count of errors in collection after adding the error. Note: Since the error might have been accumulated, there might be no error count increment.</returns>
        private int AddError(IList<BaseError> errorCollection, BaseError baseError, bool accumulate)
        {
            // With accumulation on, the new error is offered to each stored error in turn. The
            // first one whose IncrementNumberIfEqual returns true absorbs it, and no new item is
            // added.
            bool triggerNewItem = true;
            if (accumulate)
            {
                foreach (BaseError error in errorCollection)
                {
                    if (error.IncrementNumberIfEqual(baseError))
                    {
                        triggerNewItem = false;
                        break;
                    }
                }
            }

            if (triggerNewItem)
            {
                // The insertion is queued through WpfControlExtensions.QueueInvoke rather than
                // done directly. Inserting at index 0 keeps the newest error first.
                WpfControlExtensions.QueueInvoke(new Action(() =>
                {
                    try
                    {
                        errorCollection.Insert(0, baseError);
                    }
                    catch (Exception exc)
                    {
                        // A failed insert is only traced, so the error is not reported a second
                        // time through this handler.
                        Trace.WriteLine(Utils.DescribeException(exc));
                    }
                }));
            }

            return errorCollection.Count;
        }

        /// <summary>
        /// Central error path: builds a BaseError from the exception, stores it in a list, appends
        /// it to the all-errors file, shows its message on the status bar and forwards the
        /// exception to the remote host when one is set.
        /// </summary>
        private void HandleException(Exception ex)
        {
            // The timestamp is local time. The text covers two levels of the exception, and the
            // original exception is kept on the error.
            BaseError baseError = new BaseError
            {
                TimeStamp = DateTime.Now,
                ErrorString = Utils.ExceptionToString2Levels(ex),
                Ex = ex
            };

            WELRORAApplicationException welroraEx = ex as WELRORAApplicationException;
            if (welroraEx != null)
            {
                HandleApplicationException(welroraEx, baseError);
            }
            else
            {
                // Errors not derived from WELRORAApplicationException are always accumulated, and
                // no lock is taken around this call.
                NrOfErrors = AddError(Errors, baseError, true);
            }

            // Every error is appended to the all-errors file as one UTF-8 line, even when it was
            // accumulated into an existing entry. The lock keeps concurrent handlers from writing
            // at the same time.
            lock (syncObjectErrorFile)
            {
                File.AppendAllText(Utils.PathAllErrors, baseError.ToString() + Environment.NewLine, Encoding.UTF8);
            }
            // The message is shown on the status bar as an error. It clears after 15 seconds when
            // ResetErrorMessagesOnStatusBar is on, and otherwise stays until later text replaces
            // it.
            TextualState = ex.Message;
            TextualStateType = TextualStateType.Error;
            if (Settings.Default.ResetErrorMessagesOnStatusBar)
            {
                ResetTextualStateTimer(TimeSpan.FromSeconds(15));
            }
            else
            {
                ResetTextualStateTimer(Timeout.InfiniteTimeSpan);
            }
            // Forwarded only when a remote host is connected.
            remoteHost?.ReportException(ex);
        }


        /// <summary>
        /// Handles the ExceptionOccurred event of the Utils control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ApplicationExceptionEventArgs"/> instance containing the event data.</param>
        private void Utils_ApplicationExceptionOccurred(object sender, ApplicationExceptionEventArgs e)
        {
            // Entry point for exceptions reported through Utils. A failure inside HandleException
            // is only traced, not reported through Utils again, so an error in the error handling
            // does not come back into this handler.
            Utils45.LogStartBackgroundTask(this);

            try
            {
                HandleException(e.ex);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(Utils.DescribeException(exc));
            }
        }

    }
}
