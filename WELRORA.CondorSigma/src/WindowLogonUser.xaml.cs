using System;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Logs a user in with name and password. On success the user's settings become
    /// <see cref="MachineParameters.CurrentUser"/>, which lets the main window evaluate the rights
    /// of the new user; a wrong name or password leaves the current user as it is.
    /// </summary>
    public partial class WindowLogonUser : Window
    {
        public WindowLogonUser(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            Title = CondorSigma.Resources.Login;
            labelUserName.Content = CondorSigma.Resources.User_name;

            // The name of the user logged in now is offered, so only the password is typed.
            textUserName.Text = Context.GetInstance().MachineParameters.CurrentUser?.Name ?? string.Empty;
            Loaded += (s, e) =>
            {
                if (string.IsNullOrEmpty(textUserName.Text))
                    textUserName.Focus();
                else
                    textPassword.Focus();
            };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Logon(textUserName.Text.Trim(), textPassword.Password);
                DialogResult = true;
            }
            catch (LogonException ex)
            {
                Utils.HandleExpectedException(ex);
                Utils.MessageBoxImpl.MessageBoxShow(this, ex.Message, ex.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                textPassword.Clear();
                textPassword.Focus();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Checks the name and password against the users in the database; a user without a
        /// password logs in with an empty one.
        /// </summary>
        private static void Logon(string userName, string password)
        {
            IDataRepository repository = DataRepository.GetInstance();
            USER_Users user = string.IsNullOrEmpty(userName) ? null : repository.TryGetUserFromUserName(userName);
            if (user == null)
                throw new LogonException(CondorSigma.Resources.No_valid_user_selected, CondorSigma.Resources.User_name_error);

            string storedPassword = UtilsPasswordEncryption.ToInsecureString(UtilsPasswordEncryption.DecryptString(user.USER_Password));
            if (!string.Equals(storedPassword, password ?? string.Empty, StringComparison.Ordinal))
                throw new LogonException(string.Format(CondorSigma.Resources.F1_Password_not_correct, user.USER_UserName), CondorSigma.Resources.Password_error);

            Context.GetInstance().MachineParameters.CurrentUser = repository.GetUserSetting(user);
        }
    }
}
