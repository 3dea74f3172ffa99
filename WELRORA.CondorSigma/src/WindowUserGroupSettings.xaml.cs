/*
 * Opens an editor for one user group's user-interface authorisations and saves the edits to the
 * data repository. The constructor loads the group's stored authorisations and reconciles them
 * with the software's authorisation list, then binds them to a grid grouped by the UCText column.
 * The two toggle buttons flip the visibility or enabled flag of the selected grid row in place. OK
 * writes the edited set back to the group and commits it. If the signed-in user belongs to that
 * group, OK also pushes the group set into the live software authorisations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses.Users;



namespace WELRORA.CondorSigma
{
    public partial class WindowUserGroupSettings : Window
    {

        /// <summary>
        /// Static, so every instance shares it: it is reset to false on each construction and set
        /// to true only after a successful save in ButtonOk_Click.
        /// </summary>
        public static bool UserGroupConfirmed = false;
        /// <summary>
        /// Wraps groupauthorisations.Authorisations so the Xceed grid can show the rows grouped,
        /// while edits still go to the same list that is saved on OK.
        /// </summary>
        DataGridCollectionViewSource _dvs_authorisations;



        UGRP_UserGroups _usergroup;
        User currentuser;
        UserInterfaceAuthorisations groupauthorisations;
        SoftwareUserInterfaceAuthorisations _softwareauthorisations;

        readonly IDataRepository _repository;

        /// <summary>
        /// The default constructor
        /// </summary>
        public WindowUserGroupSettings()
        {
            InitializeComponent();

            UserGroupConfirmed = false;
        }

        /// <summary>
        /// This constructor opens the window for showing the user group settings
        /// </summary>
        /// <param name="owner">The owner of this window</param>
        /// <param name="usergroup">The user group to edit</param>
        /// <param name="softwareauthorisations">The authorisations of the software</param>
        public WindowUserGroupSettings(Window owner, UGRP_UserGroups usergroup, SoftwareUserInterfaceAuthorisations softwareauthorisations)
            : this()
        {

            Owner = owner;
            var mp = (MachineParameters)Context.GetInstance().MachineParameters;
            _repository = DataRepository.GetInstance();
            this.currentuser = mp.CurrentUser;
            _softwareauthorisations = softwareauthorisations;


            _usergroup = usergroup;

            // A null result means the group has no stored authorisations yet.
            groupauthorisations = _repository.GetUserGroupAuthorisations(usergroup);

            // With no stored set, the group starts from a copy of the software's authorisations;
            // otherwise the stored set is synced so that it lines up with the software's list.
            if (groupauthorisations == null)
            {
                Trace.WriteLine("Group authorisations are not available.");
                groupauthorisations = new UserInterfaceAuthorisations();
                groupauthorisations.Authorisations = softwareauthorisations.CopyUserInterfaceAuthorisationsFromSoftware();
            }
            else
            {
                Trace.WriteLine("Group authorisations are available and will be synced.");
                groupauthorisations.Authorisations = softwareauthorisations.SyncGroupAuthorisationsWithSoftwareAuthorisations(groupauthorisations);
            }

            // The window binds to the group entity, while the level panel binds to the
            // authorisations object, so the two parts of the form edit different objects.
            this.DataContext = usergroup;
            stackLevel.DataContext = groupauthorisations;

            // Only these three operator levels can be chosen, listed in the order they appear in
            // the combo.
            var levels = GetAllowedLevels();
            comboUserLevel.ItemsSource = levels;

            _dvs_authorisations = new DataGridCollectionViewSource();
            _dvs_authorisations.Source = groupauthorisations.Authorisations;


            // Rows that share the same UCText value are shown together under one group header.
            _dvs_authorisations.GroupDescriptions.Add(new DataGridGroupDescription("UCText"));

            dbEditAuthorisations.ItemsSource = _dvs_authorisations.View;

          
        }



        private static List<User.OperatorLevels> GetAllowedLevels()
        {
            return new List<User.OperatorLevels>
            {
                User.OperatorLevels.Operator,
                User.OperatorLevels.Expert,
                User.OperatorLevels.Engineer 
            };
        }

      

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The repository returns the group entity to keep, so _usergroup is replaced
                // before SavePendingChanges commits it and before its number is compared below.
                _usergroup = _repository.SetUserGroupAuthorisations(_usergroup, groupauthorisations);
                _repository.SavePendingChanges();

                //If logged in users group authorisations are changed, the software authorisations are being synced.
                //Use the database to check if the usergroup is different from the logged in user's one. This is done because
                //the groupauthorisations might not be the same as the group's database authorisations.
                //if the groupauthorisations are different from the currentuser authorisations, then the logged in user's software authorisations must be updated.
                if (groupauthorisations != null && currentuser != null)
                {
                    // The user is read from the database by name so that the group comparison uses
                    // the stored group number.
                    USER_Users usr = _repository.TryGetUserFromUserName(currentuser.Name);

                    if (usr != null)
                    {
                        // The live software authorisations change only when the edited group is
                        // the signed-in user's own group; edits to any other group are only
                        // stored.
                        if (usr.USER_UserGroupNr == _usergroup.UGRP_UserGroupNr )
                        {
                            Trace.WriteLine("Software authorisations are synced with group authorisations.");
                            _softwareauthorisations.SyncSoftwareAuthorisationsWithGroupAuthorisations(groupauthorisations);

                            foreach (var auth in _softwareauthorisations.Authorisations)
                            {
                                Trace.WriteLine(auth.ToString());
                            }
                        }
                    }
                }

                // Reached only after the save and the sync have completed; an exception skips
                // this, leaving the flag false and the window open.
                UserGroupConfirmed = true;
                Close();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }


        private void ButtonChangeVisibility_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {

                UIAuthorisation selecteditem = dbEditAuthorisations.SelectedItem as UIAuthorisation;

                if (selecteditem != null)
                {
                    // Cycles the selected row: Visible becomes Hidden, while Hidden and Collapsed
                    // both become Visible, so a Collapsed row never comes back as Collapsed.
                    if (selecteditem.UAVisibility == Visibility.Visible)

                        selecteditem.UAVisibility = Visibility.Hidden;

                    else
                        if (selecteditem.UAVisibility == Visibility.Collapsed)

                        selecteditem.UAVisibility = Visibility.Visible;
                    else


                        if (selecteditem.UAVisibility == Visibility.Hidden)
                        selecteditem.UAVisibility = Visibility.Visible;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }

        }



        private void ButtonChangeEnabled_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                UIAuthorisation selecteditem = dbEditAuthorisations.SelectedItem as UIAuthorisation;

                if (selecteditem != null)
                {
                    // Flips the flag on the bound row in place; nothing is stored until OK is
                    // pressed.
                    if (selecteditem.UAEnabled == true)
                        selecteditem.UAEnabled = false;
                    else
                        selecteditem.UAEnabled = true;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }

        }



   
    }
}
