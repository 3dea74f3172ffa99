/*
 * Shows an automation's sample definitions as one UserControlSampleDefinition row per record in
 * listDefinitions. The list passed to the constructor is shared state: inserting or deleting
 * changes that list, the repository and the list box together, so row order matches list order. On
 * Loaded, the forms list is built first and then the rows, because every row is given forms_list.
 * The parameterless constructor sets up the machine parameters and repository that the other
 * methods use.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlAutomationSampleDefinitions.xaml
    /// </summary>
    public partial class UserControlAutomationSampleDefinitions : UserControl
    {
        MachineParameters machineParameters;
        IDataRepository repository;
        ITester _tester;
        List<FORM_Forms> forms_list;

        public UserControlAutomationSampleDefinitions()
        {
            InitializeComponent();
            machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
            repository = DataRepository.GetInstance();
        }

        public UserControlAutomationSampleDefinitions(int automationNr, List<MACR_SampleDefinitions> listSampleDefinitions, ITester tester)
            : this()
        {

            InitializeComponent();

            _tester = tester;

            // Rows are built on Loaded, not in the constructor. Forms must load first because each
            // row takes forms_list when it is created.
            Loaded += (s, e) =>
            {
                LoadFormsList();
                LoadSampleDefinitions(automationNr, listSampleDefinitions);
            };

            // The handlers capture the constructor's list instance, so later inserts and deletes
            // edit the caller's list directly.
            ButtonInsertDefinition.Click += (s, e) => InsertSampleDefinition(automationNr, listSampleDefinitions);
            ButtonDeleteDefinition.Click += (s, e) => DeleteSampleDefinition(automationNr, listSampleDefinitions);
        }

        private void LoadFormsList()
        {
            // With FilterOnTester set, forms are requested for the tester's serial number. With no
            // tester, the type is null, the same as when filtering is off.
            string type = machineParameters.FilterOnTester ? _tester?.SerialNumber : null;
            forms_list = repository.GetAllForms(type);
            // A null result becomes an empty list, so the Insert below and the rows always get a
            // list.
            if (forms_list == null)
                forms_list = new List<FORM_Forms>();
            var noneForm = repository.GetNoneForm();
            // The none form goes at index 0 so it heads the choices ahead of the repository's
            // forms.
            if (noneForm != null)
                forms_list.Insert(0, noneForm);
        }

        private void InsertSampleDefinition(int automationNr, List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                // The repository creates the record for automationNr. A null result leaves the
                // list and the list box unchanged, and otherwise the new row is appended and
                // selected.
                var sampleDefinition = repository.InsertSampleDefinition(automationNr);
                if (sampleDefinition != null)
                {
                    listSampleDefinitions.Add(sampleDefinition);
                    listDefinitions.Items.Add(new UserControlSampleDefinition(sampleDefinition, forms_list, _tester));
                    listDefinitions.SelectedIndex = listDefinitions.Items.Count - 1;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void DeleteSampleDefinition(int automationNr, List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                var userControl = listDefinitions.SelectedItem as UserControlSampleDefinition;
                if (userControl != null)
                {
                    var definition = userControl.DataContext as MACR_SampleDefinitions;
                    if (definition != null)
                    {
                        repository.SavePendingChanges();

                        if (listSampleDefinitions != null)
                        {
                            // The index is taken before removal so the selection moves to the
                            // previous row. For example, deleting row 3 selects row 2, and
                            // deleting row 0 gives -1, which leaves nothing selected.
                            var index = listDefinitions.SelectedIndex;

                            // The record is removed from the caller's list, from the repository
                            // and from the list box, in that order.
                            listSampleDefinitions.Remove(definition);
                            repository.DeleteSampleDefinition(definition);
                            listDefinitions.Items.Remove(userControl);

                            listDefinitions.SelectedIndex = index - 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadSampleDefinitions(int automationNr, List<MACR_SampleDefinitions> listSampleDefinitions)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                // Clearing first stops rows from being added twice when Loaded fires more than
                // once, for example when the control is placed in the visual tree again.
                listDefinitions.Items.Clear();

                if (listSampleDefinitions != null && listSampleDefinitions.Count() > 0)
                {
                    foreach (var sampleDefinition in listSampleDefinitions)
                    {
                        listDefinitions.Items.Add(new UserControlSampleDefinition(sampleDefinition, forms_list, _tester));
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
