/*
 * Fills the main window's settings and management screens lazily, as each placeholder asks to be
 * brought into view, and empties them again when they are hidden or disabled. Most handlers follow
 * the same steps: check that the placeholder is visible and enabled, set SideBarText to the
 * screen's caption, and create the screen's control only while its Content is null, so the control
 * is reused while it stays shown and rebuilt after it has been cleared. The handlers share the
 * static softwareAuthorisations object and the
 * softwareAuthorizationShouldBeReloadedBecauseOfCultureChange flag, which the culture-change
 * handler sets and the user groups handler clears. Exceptions are caught in each handler and
 * passed to Utils.HandleException, so a failing screen does not end the event.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WELRORA.Mock.Camera;
using WELRORA.QueryModel;
using WELRORA.ResultCodesCore;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigma
{
    /// <summary>
    ///   Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow
    {
        #region IUserRightsEvaluator Members

        /// <summary>
        /// Static, so every MainWindow instance shares one authorisations object; the user groups
        /// screen receives it whole, and its Authorisations are passed on to the query and methods
        /// screens each time those come into view.
        /// </summary>
        public static SoftwareUserInterfaceAuthorisations softwareAuthorisations = new SoftwareUserInterfaceAuthorisations();

        #endregion

        /// <summary>
        /// Reacts to a UI culture change by updating the layout direction and marking the user
        /// groups screen for a rebuild.
        /// </summary>
        void Application_CultureInfoChanged(object sender, UICultureChangedEventArgs e)
        {
            CultureInfo uiCulture = e.NewUICulture;
            // With a null NewUICulture the layout direction is left as it is, but the reload flag
            // below is still set.
            if (uiCulture != null)
            {
                // A right-to-left culture such as Arabic mirrors the whole window, and any other
                // culture restores left-to-right layout.
                FlowDirection = uiCulture.TextInfo.IsRightToLeft
                                    ? FlowDirection.RightToLeft
                                    : FlowDirection.LeftToRight;
                IsTopToBottomLanguage = CultureInfoHelper.IsTopToBottomLanguage(uiCulture);
            }

            // The next time the user groups screen comes into view, this flag makes it rerun
            // QueryUserControlsforUserRights and build a new control even if it already has
            // content.
            softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = true;
        }

        void PlaceHolderSoftwareSettings_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderSoftwareSettings.Visibility == Visibility.Visible
                    && placeHolderSoftwareSettings.IsEnabled)
                {
                    // Unlike the other handlers, this one changes the side bar caption only while
                    // the first tab of the main menu is selected.
                    if (MainTabControlMenu.SelectedIndex == 0)
                    {
                        SideBarText = CondorSigma.Resources.Software_settings;
                    }

                    // The control goes into groupSoftwareSettings, not into the placeholder, so
                    // the null check and the clearing below both act on that group.
                    if (groupSoftwareSettings.Content is null)
                    {
                        groupSoftwareSettings.Content = new UserControlSoftwareSettings(this, this, Tester);
                    }
                }
                else
                {
                    // Dropping the control while the screen is hidden or disabled means the next
                    // visible, enabled showing builds a new one from scratch.
                    groupSoftwareSettings.Content = null;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        void PlaceHolderResultcodeGroup_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderResultcodeGroup.Visibility == Visibility.Visible
                    && placeHolderResultcodeGroup.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Resultcode_groups;
                    if (placeHolderResultcodeGroup.Content is null)
                    {
                        placeHolderResultcodeGroup.Content = new UserControlResultcodeGroup();
                    }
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
        }

        void PlaceHolderQueryScreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeholderQueryScreen.Visibility == Visibility.Visible
                    && placeholderQueryScreen.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Query;
                    // The rights are pushed on every showing, not only on creation, so an existing
                    // overview gets the current user's rights; with no current user, this step is
                    // skipped.
                    if ((softwareAuthorisations != null) && (this.MachineParameters.CurrentUser != null))
                    {
                        _spcQueryModelService.SetQueryScreenAuthorisations(
                            softwareAuthorisations.Authorisations,
                            this.MachineParameters.CurrentUser.IsWELRORAUser);
                    }

                    // There is no else branch here, so the query overview keeps its content while
                    // hidden or disabled and is built only once.
                    if (placeholderQueryScreen.Content is null)
                    {
                        // The overview control comes from the query model service, which is handed
                        // the SPCServicesForQuery singleton as its data source.
                        placeholderQueryScreen.Content =
                            _spcQueryModelService.GetQueriesOverview(SPCServicesForQuery.Instance);
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderForms_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeholderForms.Visibility == Visibility.Visible && placeholderForms.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Form_editor;
                    if (placeholderForms.Content is null)
                    {
                        placeholderForms.Content = SPCModel.SPCModel.GetSPCFormsEditor(null);
                    }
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
        }

        void PlaceHolderMethods_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeholderMethods.Visibility == Visibility.Visible &&
                    placeholderMethods.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Methods;
                    if (placeholderMethods.Content is null)
                    {
                        // The overview is created only once, but the rights call below runs on
                        // every visible showing.
                        placeholderMethods.Content = SPCModel.SPCModel.GetMethodsOverview();
                    }

                    // Called after the overview exists, so rights apply to it even when it was
                    // just created on this pass.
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
        }

        void PlaceHolderUsersScreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderUsersScreen.Visibility == Visibility.Visible &&
                    placeHolderUsersScreen.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Users;
                    if (placeHolderUsersScreen.Content is null)
                    {
                        var userControlUsers = new UserControlUsers();
                        placeHolderUsersScreen.Content = userControlUsers;
                    }
                }
                else
                {
                    placeHolderUsersScreen.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderUserGroupsScreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderUserGroupsScreen.Visibility == Visibility.Visible &&
                    placeHolderUserGroupsScreen.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.User_authorisation_groups;

                    // The screen is rebuilt either when it is empty or when a culture change has
                    // been flagged since the last build.
                    if ((placeHolderUserGroupsScreen.Content is null) ||
                        softwareAuthorizationShouldBeReloadedBecauseOfCultureChange)
                    {
                        // The user rights query must run before the control is constructed,
                        // because the new control is given softwareAuthorisations as it stands
                        // after the query.
                        QueryUserControlsforUserRights();
                        placeHolderUserGroupsScreen.Content = new UserControlUserGroups(softwareAuthorisations);
                        // The flag is cleared only after the control was built; if either step
                        // throws, the flag stays set and the next showing tries again.
                        softwareAuthorizationShouldBeReloadedBecauseOfCultureChange = false;
                    }
                }
                else
                {
                    placeHolderUserGroupsScreen.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderTestScreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderTestScreen.Visibility == Visibility.Visible &&
                    placeHolderTestScreen.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Test;
                    if (placeHolderTestScreen.Content is null)
                    {
                        // Filling the placeholder is left to BringTestScreenIntoView, which this
                        // null check calls only while the test screen is empty.
                        BringTestScreenIntoView();
                    }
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
        }

        void PlaceHolderGRRscreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderGRRscreen.Visibility == Visibility.Visible &&
                    placeHolderGRRscreen.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.GRR;
                    if (placeHolderGRRscreen.Content is null)
                    {
                        // As with the test screen, BringGRRScreenIntoView is called only while the
                        // placeholder has no content.
                        BringGRRScreenIntoView();
                    }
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
        }

        void PlaceHolderAutomation_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderAutomation.Visibility == Visibility.Visible &&
                    placeHolderAutomation.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Automation;
                    if (placeHolderAutomation.Content is null)
                    {
                        // BringAutomationIntoView builds the automation screen; database errors it
                        // raises are caught separately below.
                        BringAutomationIntoView();
                    }
                }
                else
                {
                    placeHolderAutomation.Content = null;
                }
            }
            catch (EntityCommandExecutionException ex)
            {
                // An EntityCommandExecutionException is reported as a database version mismatch
                // rather than going to the general handler; any other exception still reaches
                // Utils.HandleException.
                Utils.ReportError(new CollectedDatabaseFunctionsException(
                                          "Database error (may have to be updated)",
                                          ApplicationErrorsDb.VersionMismatch, ex), true, false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        void PlaceHolderTesterSetup_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderTesterSetup.Visibility == Visibility.Visible &&
                    placeHolderTesterSetup.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Tester_setup;
                    if (placeHolderTesterSetup.Content is null)
                    {
                        placeHolderTesterSetup.Content = new UserControlTesterSetup(Tester, this);
                    }
                }
                else
                {
                    placeHolderTesterSetup.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderMUSetup_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // The locale switch runs before the visibility check, so it happens on every call,
                // even when the screen is hidden; if there is no current user, the exception lands
                // in the catch below.
                CultureInfoHelper.ChangeLocale(this.MachineParameters.CurrentUser.Culture,
                                               this.MachineParameters.CurrentUser.UICulture);

                if (placeHolderMUSetup.Visibility == Visibility.Visible &&
                    placeHolderMUSetup.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.MU_setup;
                    if (placeHolderMUSetup.Content is null)
                    {
                        // A trace line marks each time the MU setup control is created, which
                        // happens only after the placeholder was empty.
                        Trace.WriteLine("Load the MU setup");
                        placeHolderMUSetup.Content = new UserControlMUSetup(Tester, this);
                    }
                }
                else
                {
                    placeHolderMUSetup.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderCalibration_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeHolderCalibration.Visibility == Visibility.Visible &&
                    placeHolderCalibration.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.Calibration;
                    if (placeHolderCalibration.Content is null)
                    {
                        placeHolderCalibration.Content = new UserControlCalibration(Tester, this);
                    }
                }
                else
                {
                    placeHolderCalibration.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceholderSPCDataExport_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                if (placeholderSPCDataExport.Visibility == Visibility.Visible &&
                    placeholderSPCDataExport.IsEnabled)
                {
                    SideBarText = CondorSigma.Resources.SPCExport;
                    // When AvailableExportTypes is null, no control is created and the placeholder
                    // stays empty; the same check runs again on the next showing.
                    if ((placeholderSPCDataExport.Content is null) &&
                        (this.MachineParameters.AvailableExportTypes != null))
                    {
                        placeholderSPCDataExport.Content = new UserControlSPCDataExport();
                    }
                }
                else
                {
                    placeholderSPCDataExport.Content = null;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderInfoTester_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // No visibility or enabled check is made here, and the content is never cleared in
                // this handler.
                SideBarText = CondorSigma.Resources.Tester_information;
                if (placeHolderInfoTester.Content is null)
                {
                    // GetOverview is called only when the info control is first created; later
                    // showings reuse that control and do not call it again.
                    placeHolderInfoTester.Content = new UserControlInfo(GetOverview());
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        void PlaceHolderInfoSoftware_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // Only the side bar caption changes here; this handler builds no content.
                SideBarText = CondorSigma.Resources.Software_information;
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        #region Nested type: LockClass

        internal class LockClass
        {
        }

        #endregion

        /// <summary>
        /// Counts Unloaded events and, from the second one on, marks all current errors as viewed.
        /// </summary>
        void HandleUnloadTabItemError(object s, RoutedEventArgs e)
        {
            nrOfTimesInUnloaded++;
            // The first Unloaded is ignored: on the first call the counter becomes 1 and nothing
            // changes; on the second it becomes 2 and NrOfErrorsLastViewed is set to NrOfErrors,
            // and so on for each later call.
            if (nrOfTimesInUnloaded > 1)
            {
                NrOfErrorsLastViewed = NrOfErrors;
            }
        }

        void PlaceHolderServiceScreen_GotFocus(object sender, RequestBringIntoViewEventArgs e)
        {
            try
            {
                // As with the software information screen, only the side bar caption is updated.
                SideBarText = CondorSigma.Resources.Service_screen;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
