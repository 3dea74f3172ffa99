/*
 * Shows all user groups from the data repository and opens a modal settings window for the
 * selected group, either from the change button or on a double click. The list is read when the
 * control loads, on refresh, and again after a group has been confirmed in the settings window;
 * the confirmation is read through a static flag of that window. Editing needs the software
 * authorisations passed to the second constructor, and the parameterless constructor leaves them
 * null, so editing then does nothing. Every handler logs the operator action and routes errors to
 * the common handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists the user groups; the authorisations of a group are edited in WindowUserGroupSettings.
    /// </summary>
    public partial class UserControlUserGroups : UserControl
    {
        private readonly IDataRepository repository;
        private readonly SoftwareUserInterfaceAuthorisations softwareAuthorisations;

        public UserControlUserGroups()
        {
            InitializeComponent();
            repository = DataRepository.GetInstance();
        }

        /// <param name="softwareAuthorisations">The authorisations of the software, which a group's
        /// authorisations are synced with.</param>
        public UserControlUserGroups(SoftwareUserInterfaceAuthorisations softwareAuthorisations)
            : this()
        {
            this.softwareAuthorisations = softwareAuthorisations;
        }

        private void UserControlUserGroups_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadUserGroups();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadUserGroups()
        {
            // Reads every group anew from the repository on each call, and the list shows the
            // returned collection as it is.
            listUserGroups.ItemsSource = repository.GetAllUserGroups();
        }

        /// <summary>
        /// The settings window stores a confirmed edit itself.
        /// </summary>
        private void EditSelectedUserGroup()
        {
            UGRP_UserGroups group = listUserGroups.SelectedItem as UGRP_UserGroups;
            if (group != null && softwareAuthorisations != null)
            {
                new WindowUserGroupSettings(Window.GetWindow(this), group, softwareAuthorisations).ShowDialog();
                // The flag is a static member of the settings window class and is read after the
                // modal ShowDialog has returned; only a confirmed edit causes a reload.
                if (WindowUserGroupSettings.UserGroupConfirmed)
                {
                    LoadUserGroups();
                }
            }
        }

        private void ButtonChangeUserGroup_Click(object sender, RoutedEventArgs e)
        {
            // The operator action is logged before the try, so it is recorded even when the edit
            // then fails.
            Utils45.OperatorLogSend(this);
            try
            {
                EditSelectedUserGroup();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ListUserGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                EditSelectedUserGroup();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                LoadUserGroups();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
