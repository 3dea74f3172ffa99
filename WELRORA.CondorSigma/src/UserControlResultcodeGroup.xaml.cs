/*
 * Manages result-code groups. A combo box lists all groups from the repository, and the selected
 * group is shown by a UserControlResultcodes built in a placeholder from a shared list of every
 * result code. Data is loaded in the Loaded handler, and only while the parent tab item is
 * selected. Add, edit and copy open a WindowResultcodeGroup dialog on a group. Add, delete and
 * copy also keep the database, the image files and the combo's collection in step, and copy
 * reloads the shared code list afterwards. The export and import buttons are collapsed at
 * construction, and their handlers only write an operator log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.ResultCodesCore;
using System.Collections.ObjectModel;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using System.Xaml;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlResultcodeGroup.xaml
    /// </summary>
    public partial class UserControlResultcodeGroup : UserControl
    {
        /// <summary>
        /// Holds every result code of every group; the same collection is handed, with the selected
        /// group, to each UserControlResultcodes built here.
        /// </summary>
        private ObservableCollection<WELRORA.SPCDatabase.RCOD_Resultcodes> _resultcodes = new ObservableCollection<RCOD_Resultcodes>();
        /// <summary>
        /// Backs the combo box through its DataContext; stays null until the Loaded handler runs
        /// with the parent tab selected.
        /// </summary>
        private ObservableCollection<RCGR_ResultcodeGroups> _resultcodegroups;
        private readonly IDataRepository _repository;

        public UserControlResultcodeGroup()
        {
            InitializeComponent();
            
             // Taken once here; every database call in this control goes through it.
             _repository = DataRepository.GetInstance();

            foreach (var item in new List<UIElement> { btnExportResultcodeGroups , btnImportResultcodeGroups })
            {
                item.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Load resultcode data
        /// </summary>
        private void LoadResultcodesPlaceholder(object sender, SelectionChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                if (comboResultcodeGroups.SelectedItem != null)
                {
                    RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;
                    // A new UserControlResultcodes replaces the placeholder content on each
                    // selection, so nothing of the previous group's control is kept.
                    this.groupPlaceholderResultcodes.Content = new UserControlResultcodes(rcgr , _resultcodes , null, true, true, false);
                }                
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Laadt het 'bewerk resultcodegroep' window op
        /// </summary>
        private void LoadResultcodeGroupWindow(RCGR_ResultcodeGroups rcgr)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                // ShowDialog blocks until the dialog closes, so callers read rcgr afterwards;
                // Insert checks its description at that point.
                var windowResultcodeGroup = new WindowResultcodeGroup(Window.GetWindow(this), rcgr);
                windowResultcodeGroup.ShowInTaskbar = false;

                windowResultcodeGroup.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Load all resultcodes
        /// </summary>
        private void LoadAllResultcodes()
        {
            List<RCOD_Resultcodes> rcodList = _repository.GetAllResultcodes();
            if (rcodList != null)
            {
                // A new collection replaces the field, so UserControlResultcodes instances built
                // earlier keep the old list and only ones built afterwards see fresh data; a null
                // result from the repository keeps the previous collection.
                _resultcodes = new ObservableCollection<RCOD_Resultcodes>(rcodList);
            }

            if (_resultcodes == null)
            {
                _resultcodes = new ObservableCollection<RCOD_Resultcodes>();
            }
        }

        private void UserControlResultcodeGroup_Loaded(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);

            // Nothing is queried or shown unless the parent tab item is selected.
            if (Utils.IsParentTabItemSelected(this.Parent))
            {
                try
                {
                    // get all resultcode groups
                    List<RCGR_ResultcodeGroups> rcgr = _repository.GetAllResultcodeGroups();
                    // A null result becomes an empty collection, so the combo and later Add and
                    // Remove calls always have a list once loading ran.
                    if (rcgr == null)
                    {
                        _resultcodegroups = new ObservableCollection<RCGR_ResultcodeGroups>();
                    }
                    else
                    {
                        _resultcodegroups = new ObservableCollection<RCGR_ResultcodeGroups>(rcgr);
                    }

                    // get all resultcodes for all groups
                    LoadAllResultcodes();

                    // fill combobox
                    comboResultcodeGroups.DataContext = this._resultcodegroups;

                    // Als er een ResultcodeGroup geselecteerd is, dan alle onderliggende resultcodes ophalen
                    if (comboResultcodeGroups.SelectedItem != null)
                    {
                        // A selection kept from an earlier load gets a new placeholder built on
                        // the freshly reloaded codes.
                        RCGR_ResultcodeGroups rcgr_group = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;
                        this.groupPlaceholderResultcodes.Content = new UserControlResultcodes(rcgr_group, _resultcodes, null, true, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Controls the 'Add' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void Insert_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The group record is created first with an empty description, so the dialog has a
                // stored record to edit.
                RCGR_ResultcodeGroups rcgr = _repository.InsertResultcodeGroup("");

                if (rcgr != null)
                {
                    // load window
                    LoadResultcodeGroupWindow(rcgr);

                    // Als er een resultcode-omschrijving ingevuld is
                    if (rcgr.RCGR_ResultcodeGroupDescription != "")
                    {
                        // add in combobox
                        _resultcodegroups.Add(rcgr);

                        // select in combobox
                        comboResultcodeGroups.SelectedIndex = _resultcodegroups.IndexOf(rcgr);
                    }
                    // anders record verwijderen
                    else
                    {
                        // Only an exact empty description removes the record created above; any
                        // other value, including null, keeps it and adds it to the combo.
                        _repository.DeleteResultcodeGroup(rcgr);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Controls the 'Delete' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void Delete_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (comboResultcodeGroups.SelectedItem != null)
                {
                    // Order after confirming: database record, then image files by group number,
                    // then the combo list, then the selection; if an earlier step throws, the
                    // later ones are skipped.
                    RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;

                    // Je wordt gevraagd of je het record wilt verwijderen
                    if ((MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), String.Format(WELRORA.CondorSigma.Resources.F1_The_resultcode_group_0_and_all_resultcodes_for_this_group_will_be_deleted_Are_you_sure, rcgr.RCGR_ResultcodeGroupDescription), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)))
                    {
                        // Any answer but Yes (the default here is No) leaves database, images and
                        // list untouched.
                        return;
                    }

                    // delete from database., including all rcod's for this rcgr!
                    _repository.DeleteResultcodeGroup(rcgr);

                    // delete image files
                    WELRORA.ResultCodesCore.ResultCode.DeleteResultcodeGroupImages(rcgr.RCGR_ResultcodeGroupNr);

                    // remove from combobox
                    _resultcodegroups.Remove(rcgr);

                    // set selected value
                    comboResultcodeGroups.SelectedIndex = _resultcodegroups.Count() - 1;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Controls the 'Edit' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void Edit_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The as-cast turns a null or non-group selection into null, which is ignored
                // without error.
                RCGR_ResultcodeGroups rcgr = comboResultcodeGroups.SelectedItem as RCGR_ResultcodeGroups;

                if (rcgr != null)
                {
                    // open window
                    LoadResultcodeGroupWindow(rcgr);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Controls the 'Copy' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void Copy_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // A null selection gives null and the method does nothing; a selection of another
                // type throws and is reported by the catch.
                RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;

                // The group copy gets a new group number; its result codes and images are copied
                // from the old number to that new one before the dialog opens on the copy. If a
                // step throws, later steps are skipped; for example, a failed image copy leaves
                // the database copy present but absent from the combo.
                if (rcgr != null)
                {
                    // Je wordt gevraagd of je het record wilt kopieren
                    if ((MessageBoxResult.Yes != Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), String.Format(WELRORA.CondorSigma.Resources.F1_The_resultcode_group_0_and_all_resultcodes_for_this_group_will_be_copied_in_a_new_group_Are_you_sure, rcgr.RCGR_ResultcodeGroupDescription), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)))
                    {
                        // The default answer here is Yes, unlike delete; any other answer copies
                        // nothing.
                        return;
                    }

                    // copy group in database
                    RCGR_ResultcodeGroups rcgr_copy = _repository.CopyResultcodeGroup(rcgr);

                    // copy all resultcodes for this group in database
                    _repository.CopyResultcodesFromTo(rcgr.RCGR_ResultcodeGroupNr, rcgr_copy.RCGR_ResultcodeGroupNr);

                    // copy all resultcode images
                    WELRORA.ResultCodesCore.ResultCode.CopyResultcodeImagesFromTo(rcgr.RCGR_ResultcodeGroupNr, rcgr_copy.RCGR_ResultcodeGroupNr);

                    // open window
                    LoadResultcodeGroupWindow(rcgr_copy);

                    // add in combobox
                    _resultcodegroups.Add(rcgr_copy);

                    // reload all resultcodes
                    LoadAllResultcodes();

                    // select in combobox
                    comboResultcodeGroups.SelectedIndex = _resultcodegroups.IndexOf(rcgr_copy);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Controls the 'Export' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void btnExportResultcodeGroups_Click(object sender, RoutedEventArgs e)
        {
            // Only the operator log entry is sent; no export happens in this handler.
            Utils45.OperatorLogSend(this);
        }

        /// <summary>
        /// Controls the 'Import' functionality of the UserControlResultcodeGroup control
        /// </summary>
        private void btnImportResultcodeGroups_Click(object sender, RoutedEventArgs e)
        {
            // Only the operator log entry is sent; no import happens in this handler.
            Utils45.OperatorLogSend(this);
        }
    }
}
