/*
 * Shows and edits one user's settings: password, user group, culture, UI language and unit
 * settings. Its data comes from two objects that are kept side by side: the database entity
 * USER_Users and a User settings object fetched from the repository. The window is its own
 * DataContext, and its properties raise PropertyChanged so that the bindings refresh. Combo and
 * checkbox handlers keep the culture tied to the UI culture unless the user allows them to differ,
 * and they rebuild the culture list on request. OK checks the name and the password, copies the
 * settings back into the entity, and replaces the live current user when it is the same user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowUserSettings : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Static flag shared by all instances: it is reset in the constructor and set to true only
        /// once OK completes without returning early.
        /// </summary>
        public static bool UserSettingsConfirmed = false;
        MachineParameters machineParameters;

        IDataRepository repository;

        /// <summary>
        /// Both the entity and the settings object are exposed so that XAML can bind to either one.
        /// ButtonOk_Click later copies UserSetting into User.
        /// </summary>
        public USER_Users User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }
        USER_Users _user;

        public User UserSetting
        {
            get
            {
                return _userSetting;
            }
            set
            {
                _userSetting = value;
                OnPropertyChanged("UserSetting");
            }
        }
        User _userSetting;

        public bool CultureAndLanguageMayDiffer
        {
            get
            {
                return _cultureAndLanguageMayDiffer;
            }
            set
            {
                _cultureAndLanguageMayDiffer = value;
                OnPropertyChanged("CultureAndLanguageMayDiffer");
            }
        }
        bool _cultureAndLanguageMayDiffer;

        public bool ShowAllCultures
        {
            get
            {
                return _showAllCultures;
            }
            set
            {
                _showAllCultures = value;
                OnPropertyChanged("ShowAllCultures");
            }
        }
        bool _showAllCultures;

        public List<CultureInfo> Cultures
        {
            get
            {
                return _cultures;
            }
            set
            {
                _cultures = value;
                OnPropertyChanged("Cultures");
            }
        }
        List<CultureInfo> _cultures;

        public WindowUserSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This constructor opens the window for showing the user settings
        /// </summary>
        /// <param name="owner">The owner of this window</param>
        /// <param name="user">The signed in user settings</param>
        public WindowUserSettings(Window owner, USER_Users user)
            : this()
        {
            Owner = owner;
            // The window binds to itself, so the properties set below raise change notifications
            // that the bindings pick up.
            DataContext = this;
            try
            {
                machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
                repository = DataRepository.GetInstance();
                UserSettingsConfirmed = false;
                UserSetting = repository.GetUserSetting(user);
                User = user;

                // The "may differ" option starts checked only when the saved culture and UI
                // culture already differ; otherwise it stays false.
                if (!UserSetting.Culture.Equals(UserSetting.UICulture))
                {
                    CultureAndLanguageMayDiffer = true;
                }

                // Set before GetCultures, so the first list holds every culture the system knows
                // about.
                ShowAllCultures = true;
                Cultures = GetCultures();

                System.Security.SecureString decryptedpassword = WELRORA.UtilsManaged.UtilsPasswordEncryption.DecryptString(User.USER_Password);


                // The decrypted entity password is shown when the entity has one; otherwise the
                // byte password from the settings object is turned back into text. Both boxes get
                // the same value, so the confirmation check passes until the user edits one of
                // them.
                if (user.USER_Password != null)
                {

                    textPassword.Password = WELRORA.UtilsManaged.UtilsPasswordEncryption.ToInsecureString(decryptedpassword);
                    textConfirm.Password = WELRORA.UtilsManaged.UtilsPasswordEncryption.ToInsecureString(decryptedpassword);

                }
                else if (UserSetting.Password != null)
                {
                    textPassword.Password = UserSetting.Password.ByteArrayToString();
                    textConfirm.Password = UserSetting.Password.ByteArrayToString();

                }

                if (UserSetting != null)
                {

                    // The combo's items come from its DataContext, which is set a few lines below
                    // to the full list of groups, and the selection matches on UGRP_UserGroupNr.
                    comboUserGroups.SelectedValue = User.USER_UserGroupNr;
                    comboUserGroups.SelectedValuePath = "UGRP_UserGroupNr";

                    List<UGRP_UserGroups> usergrps = repository.GetAllUserGroups() ;

                    if (usergrps != null)
                    {
                        comboUserGroups.DataContext = usergrps;
                    }

                    UnitSettings unitsettings = UserSetting.UserUnitSettings;

                    if (unitsettings != null)
                    {
                        // The unit settings object builds its own UI, which is placed inside the
                        // group box.
                        groupUnitSettings.Content = unitsettings.GetUnitSettingsUI(true);
                    }
                }
                
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, although the setters above
        /// pass their names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private List<CultureInfo> GetCultures()
        {
            // Builds either the full system list, sorted with CultureInfoComparer, or the short
            // list of cultures the application knows.
            if (ShowAllCultures)
            {
                List<CultureInfo> allcultures = CultureInfo.GetCultures(CultureTypes.AllCultures).ToList();
                allcultures.Sort(new CultureInfoComparer());
                return allcultures;
            }
            return GetAllAvailableCultures().ToList();
        }

        /// <summary>
        /// Only these cultures are known to the application (see Language.resw)
        /// </summary>
        /// <returns>Known cultures</returns>
        private static CultureInfo[] GetAllAvailableCultures()
        {
            // Starts from a fixed list and appends the current, UI, default-thread and installed
            // cultures that are not already in it. For example, a current culture of "en" is
            // already listed and is skipped, but "en-US" is a different culture and is appended.
            List<CultureInfo> allcultures = new List<CultureInfo>()
            {
                CultureInfo.InvariantCulture,
                CultureInfo.DefaultThreadCurrentCulture,
                new CultureInfo("de"),
                new CultureInfo("en"),
                new CultureInfo("fr"),
                new CultureInfo("it"),
                new CultureInfo("ja"),
                new CultureInfo("ko"),
                new CultureInfo("ru"),
                new CultureInfo("vi"),
                new CultureInfo("zh"),
                new CultureInfo("zh-hant"),
            };
            List<CultureInfo> thecultures = new List<CultureInfo>();
            thecultures.Add(CultureInfo.CurrentCulture);
            thecultures.Add(CultureInfo.CurrentUICulture);
            thecultures.Add(CultureInfo.DefaultThreadCurrentCulture);
            thecultures.Add(CultureInfo.DefaultThreadCurrentUICulture);
            thecultures.Add(CultureInfo.InstalledUICulture);
            foreach (CultureInfo currentculture in thecultures)
            {
                if (!allcultures.Contains(currentculture))
                {
                    allcultures.Add(currentculture);
                }
            }
            return allcultures.ToArray();
        }
        #endregion

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // This name is compared case-insensitively and rejected, and the window stays open
                // so the user can rename.
                if (string.Compare(UserSetting.Name, "welrora", true) == 0)
                {
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(this,
                        string.Format(WELRORA.CondorSigma.Resources.F1_The_user_name_is_not_allowed_Please_change_this_name, UserSetting.Name),
                        WELRORA.CondorSigma.Resources.User_name_error, MessageBoxButton.OK, MessageBoxImage.Hand,
                        MessageBoxResult.OK, false);
                    return;
                }

                // If both boxes are null the password is cleared. If the boxes differ, the user is
                // warned and the window stays open. Any other case returns without saving.
                if (textPassword.Password == null && textConfirm.Password == null)
                {
                    _userSetting.Password = null;
                    _user.USER_Password = null;
                }
                else if (textPassword.Password != null)
                {
                    if (textPassword.Password != textConfirm.Password)
                    {
                        WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(this, WELRORA.CondorSigma.Resources.The_user_password_and_the_confirm_password_must_be_the_same_Please_check_the_password_or_confirmation, WELRORA.CondorSigma.Resources.Password_not_confirmed_error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
                        return;
                    }
                }
                else
                {
                    return;

                }


                /*We need a bit of a hack here. When we decode the USER_Password and set it into the password boxes we can't encrypt that and send that back into the database. So when we save the password we need to do the conversion
                 * from the password box back into bytearray and string and back into the user entity.  Theoretically duplication cause for errors however simplest approach for now. 
                 */
                
                //The user entity needs to be a  string
                _user.USER_Password = null;
                
                // The plain-text password is stored as bytes on the settings object, and
                // UserCopyFromSetting then carries it into the entity whose password was just
                // cleared.
                String pwd = UtilsPasswordEncryption.ToInsecureString(textPassword.SecurePassword);

                _userSetting.Password = pwd.StringToByteArray();
                repository.UserCopyFromSetting(_user, UserSetting);
                

                // When the edited user is the one signed in, the live current user is replaced, so
                // the new settings apply at once.
                if (machineParameters.CurrentUser.Name == _user.USER_UserName)
                {
                    machineParameters.CurrentUser = UserSetting;
                }

                UserSettingsConfirmed = true;
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void comboUserGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Selection changes raised before the combo has loaded, such as the one from
                // setting SelectedValue in the constructor, are ignored, so only the user's own
                // picks change the group number.
                if (comboUserGroups.IsLoaded)
                {
                    UGRP_UserGroups usergroup = comboUserGroups.SelectedItem as UGRP_UserGroups;

                    if (usergroup != null)
                    {
                        _user.USER_UserGroupNr = usergroup.UGRP_UserGroupNr;

                        
                    }

                }

            }

            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void comboUICultures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // While the two settings may not differ, picking a UI language also sets the
                // culture to the same value.
                if (!CultureAndLanguageMayDiffer)
                {
                    UserSetting.Culture = UserSetting.UICulture;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void cbCultureAndLanguageMayDiffer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Unchecking the option snaps the culture back to the current UI culture straight
                // away.
                if (!CultureAndLanguageMayDiffer)
                {
                    UserSetting.Culture = UserSetting.UICulture;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        private void cbShowAllCultures_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs after the checkbox has updated ShowAllCultures through its binding, so the
                // list is rebuilt for the new state and assigning it raises PropertyChanged.
                Cultures = GetCultures();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }
    }
}
