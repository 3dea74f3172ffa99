/*
 * Lists the user settings from the data repository and edits a user in a modal settings window.
 * The change button or a double click opens the window for the selected entry, and the insert
 * button opens it for a new, unsaved user row. After a confirmed edit the repository's pending
 * changes are saved and the list is read again. The listed items are User objects while the window
 * edits USER_Users rows, so the selection is looked up again by name. Each handler logs the
 * operator action and passes errors to the common handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists the users of the database; a user is edited in WindowUserSettings.
    /// </summary>
    public partial class UserControlUsers : UserControl
    {
        private readonly IDataRepository repository;

        public UserControlUsers()
        {
            InitializeComponent();
            repository = DataRepository.GetInstance();
        }

        private void UserControlUsers_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadUsers();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadUsers()
        {
            listUsers.ItemsSource = repository.GetAllUserSettings();
        }

        /// <summary>
        /// Opens the settings of the user; a confirmed edit is saved and the list is read again.
        /// </summary>
        private void EditUser(USER_Users user)
        {
            if (user == null)
            {
                // Reached when the name lookup of the selection finds no row; the operator is
                // told, and no window opens.
                Utils.MessageBoxImpl.MessageBoxFail(Window.GetWindow(this), CondorSigma.Resources.No_valid_user_selected);
                return;
            }

            var window = new WindowUserSettings(Window.GetWindow(this), user);
            window.ShowDialog();
            if (WindowUserSettings.UserSettingsConfirmed)
            {
                // Changes are saved before the reload, so the list reads the stored state.
                repository.SavePendingChanges();
                LoadUsers();
            }
        }

        private void EditSelectedUser()
        {
            // No selection, or an item that is not a User, leaves the method without a message,
            // unlike a failed name lookup.
            User selected = listUsers.SelectedItem as User;
            if (selected != null)
            {
                EditUser(repository.TryGetUserFromUserName(selected.Name));
            }
        }

        private void ButtonInsertUser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The new row is stored only when the settings are confirmed (UserCopyFromSetting
                // adds it); it starts in the first user group.
                var group = repository.GetAllUserGroups()?.FirstOrDefault();
                // With no user groups the new user gets group number 0, and its name starts as a
                // localised placeholder text.
                EditUser(new USER_Users
                {
                    USER_UserName = CondorSigma.Resources.User_name,
                    USER_UserGroupNr = group?.UGRP_UserGroupNr ?? 0
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ButtonChangeUser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                EditSelectedUser();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void ListUsers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                EditSelectedUser();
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
                LoadUsers();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
