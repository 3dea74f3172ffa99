/*
 * A WPF control that edits one sample definition: the operator chooses a form in a combo box and
 * attaches a measurement method by creating a new one, copying an existing one or changing the
 * current one. The constructor binds the definition and the form list, clears a stored form number
 * that is not in the list, shows the current method and wires the handlers as lambdas that capture
 * the definition. The new, copy and change paths all go through LoadMethodSettings, which shows
 * the settings dialog and writes the method number and description only on confirmation, and then
 * LoadMethod refreshes the display. Repository edits are persisted with SavePendingChanges, and
 * handler exceptions are passed to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSampleDefinition.xaml
    /// </summary>
    public partial class UserControlSampleDefinition : UserControl
    {
        /// <summary>
        /// Read in LoadMethod for the current user, whose culture formats the force range.
        /// </summary>
        private MachineParameters machineParameters;
        private IDataRepository repository;
        private ITester _tester;
        /// <summary>
        /// Method row currently linked to the definition; LoadMethod sets it and the change button
        /// reads its method number.
        /// </summary>
        private METH_Methods sampleMethod = null;

        /// <summary>
        /// Fetches the shared machine parameters and repository; the public constructor chains here
        /// through this(), so both are set before it uses them.
        /// </summary>
        private UserControlSampleDefinition()
        {
            InitializeComponent();

            machineParameters = Context.GetInstance().MachineParameters as MachineParameters;
            repository = DataRepository.GetInstance();
        }

        public UserControlSampleDefinition(MACR_SampleDefinitions sampleDefinition,
            List<FORM_Forms> formList, ITester tester)
            : this()
        {
            _tester = tester;
            this.DataContext = sampleDefinition;
            this.comboForms.DataContext = formList;
            // Index 0 is selected first, so the combo box has a selection when the definition has
            // no form number or its number is not found.
            this.comboForms.SelectedIndex = 0;
            if (sampleDefinition.MACR_FormNr != null)
            {
                var form = formList.Find(f => f.FORM_FormNr == sampleDefinition.MACR_FormNr.Value);
                if (form != null)
                {
                    this.comboForms.SelectedIndex = formList.IndexOf(form);
                }
                else
                {
                    // we should never end up here, but if we do the problem might be that a
                    // user has copied collection plans from another tester with different forms
                    this.comboForms.SelectedIndex = 0;
                    // Clearing the number and saving at once persists the fallback, so the
                    // definition is not left pointing at a form this list does not contain.
                    if (sampleDefinition.MACR_FormNr != null)
                    {
                        // Set the form to "no wafer" will at least make it possible to measure the sample
                        sampleDefinition.MACR_FormNr = null;
                        repository.SavePendingChanges();
                    }
                }
            }

            // A failure while showing the method is reported but does not stop the handler wiring
            // below, so the buttons still work.
            try
            {
                LoadMethod(sampleDefinition);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

            // Each handler closes over the constructor's sampleDefinition, so every action edits
            // the same definition object.
            this.ButtonNewMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonNewMethod_Click");
                try
                {
                    NewMethod(sampleDefinition);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

            this.ButtonChangeMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonChangeMethod_Click");
                try
                {
                    // The displayed row is fetched again by its number as an SPC method, because
                    // ChangeMethod and the settings dialog work on ISPCMethods rather than on the
                    // METH_Methods row.
                    var spcmethod = repository.GetSPCMethodByNumber(this.sampleMethod.METH_MethodNr);
                    ChangeMethod(sampleDefinition, spcmethod);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

            this.ButtonLoadMethod.Click += (s, e) =>
            {
                Utils.OperatorLogSend("ButtonLoadMethod_Click");
                try
                {
                    CopyMethod(sampleDefinition);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };

            // This handler is attached after the initial SelectedIndex is set, so that selection
            // is not written back; FormChanged also ignores changes made before the combo box is
            // loaded.
            this.comboForms.SelectionChanged += (s, e) =>
            {
                try
                {
                    FormChanged(sampleDefinition, formList);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            };
        }

        /// <summary>
        /// Null passes through; a longer name is cut to its first 50 characters, e.g. a
        /// 60-character name keeps characters 0 to 49.
        /// </summary>
        private string MethodNameToSampleDefinitionDescription(string name)
        {
            if (name == null)
                return null;

            if (name.Length > 50)
            {
                return name.Substring(0, 50);
            }

            return name;
        }

        private void CopyMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this);
            bool ok = false;
            // The || short-circuits: with no method attached there is nothing to overwrite, so no
            // question is asked; otherwise only Yes continues, and No is the default button.
            if (!sampleDefinition.MACR_MethodNr.HasValue || Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.The_current_method_will_be_overwritten_with_the_copied_method_Are_you_sure,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false) == MessageBoxResult.Yes)
            {
                ok = true;
            }

            if (ok)
            {
                var ui = new WindowSelectMethod(Window.GetWindow(this), _tester);
                ui.ShowDialog();

                // MethodNr is read from the dialog type after it closes; no value means nothing
                // was picked.
                if (WindowSelectMethod.MethodNr.HasValue)
                {
                    int methodNr = WindowSelectMethod.MethodNr.Value;
                    var spcmethod = repository.GetSPCMethodByNumber(methodNr);
                    if (spcmethod != null)
                    {
                        // The as cast yields null when the copy is not an ISPCMethods, and then
                        // nothing more happens.
                        var copy = repository.CopyMethod(spcmethod, true) as ISPCMethods;
                        if (copy != null)
                        {
                            // If the settings are confirmed, LoadMethodSettings sets the
                            // description again from MethodName; otherwise the copy is deleted
                            // and the old description is put back.
                            var oldDescription = sampleDefinition.MACR_DefinitionDescription;
                            sampleDefinition.MACR_DefinitionDescription = MethodNameToSampleDefinitionDescription(copy.MethodName);
                            repository.SavePendingChanges();
                            LoadMethodSettings(sampleDefinition, copy, true);
                            // LoadMethodSettings writes MACR_MethodNr only when the dialog is
                            // confirmed, so a number different from the copy's shows that it was
                            // cancelled.
                            if (sampleDefinition.MACR_MethodNr != copy.MethodNr)
                            {
                                sampleDefinition.MACR_DefinitionDescription = oldDescription;
                                repository.SavePendingChanges();
                            }
                            // Runs whether or not the copy was accepted, so the panel shows
                            // whichever method the definition now holds.
                            LoadMethod(sampleDefinition);
                        }
                    }
                }
            }
        }

        private void LoadMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this);
            IMethod method = null;

            // Starts in the no-method state, with only the new button visible; the change button
            // and method details appear only when both the row and its settings are found.
            this.ButtonChangeMethod.Visibility = Visibility.Hidden;
            this.ButtonNewMethod.Visibility = Visibility.Visible;

            if (sampleDefinition.MACR_MethodNr.HasValue)
            {
                sampleMethod = repository.TryGetMethodByNumber(sampleDefinition.MACR_MethodNr.Value);
                method = repository.GetMethodSetting(this.sampleMethod);

                if (this.sampleMethod != null && method != null)
                {
                    this.ButtonNewMethod.Visibility = Visibility.Hidden;
                    this.ButtonChangeMethod.Visibility = Visibility.Visible;

                    this.groupMethod.DataContext = this.sampleMethod;

                    this.textMethodName.Text = this.sampleMethod.METH_MethodName;

                    User loggedInUser = machineParameters.CurrentUser;
                    // Without a max force range or a logged-in user, the force text is left
                    // unchanged.
                    if (this.sampleMethod.METH_SensorMaxForceRange.HasValue && loggedInUser != null)
                    {
                        // The value is formatted with the logged-in user's culture, and the unit
                        // label comes from UnitForcePreset.Unit.
                        var converter = new FormatterForceToUserPreference();
                        this.textForceRange.Text = converter.Convert((double)this.sampleMethod.METH_SensorMaxForceRange.Value, typeof(string), null,
                            loggedInUser.Culture).ToString();
                        this.textForceUnit.Text = UnitForcePreset.Unit;
                    }
                }
            }
        }

        private void NewMethod(MACR_SampleDefinitions sampleDefinition)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                // A null result means no method type was chosen, and nothing is inserted.
                IMethod sm = SPCModel.SPCModel.ShowMethodTypeSelectionView();
                if (sm != null)
                {
                    // The chosen type's sample method is inserted as a new row and marked as an
                    // automation method before the settings dialog opens.
                    var copy = repository.InsertMethod(sm.GetSampleMethod());

                    copy.AutomationMethod = true;
                    if (copy != null)
                    {
                        // insert is true, so cancelling the settings deletes the row that was just
                        // inserted.
                        LoadMethodSettings(sampleDefinition, copy, true);
                        LoadMethod(sampleDefinition);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ChangeMethod(MACR_SampleDefinitions sampleDefinition, ISPCMethods spcmethod)
        {
            Utils45.LogFunctionCall(this);
            try
            {
                // insert is false, so cancelling keeps the existing method and the definition
                // unchanged.
                LoadMethodSettings(sampleDefinition, spcmethod, false);
                LoadMethod(sampleDefinition);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void LoadMethodSettings(MACR_SampleDefinitions sampleDefinition, ISPCMethods spcmethod, bool insert)
        {
            // The result is a nullable bool; only true counts as confirmation, and false or null
            // take the cancel path.
            bool? ret = SPCModel.SPCModel.ShowMethodSettingsControlForMethod(spcmethod);

            if (ret == true)
            {
                // On confirmation the definition is linked to this method and its description is
                // rebuilt from the method name, both saved together.
                sampleDefinition.MACR_MethodNr = spcmethod.MethodNr;
                sampleDefinition.MACR_DefinitionDescription = MethodNameToSampleDefinitionDescription(spcmethod.MethodName);

                repository.SavePendingChanges();
            }
            else
            {
                if (insert)
                {
                    // Only rows created by the new or copy paths are deleted on cancel, so an
                    // abandoned copy or new method is not kept.
                    repository.DeleteObject(spcmethod);
                }
            }
        }

        private void FormChanged(MACR_SampleDefinitions sampleDefinition, List<FORM_Forms> formlist)
        {
            // Selection changes raised before the combo box is loaded are ignored, so nothing is
            // saved during setup.
            if (this.comboForms.IsLoaded)
            {
                Utils45.LogFunctionCall(this);
                FORM_Forms selectedItem = this.comboForms.SelectedItem as FORM_Forms;
                if (selectedItem != null)
                {
                    // Form number 0 is stored as null, meaning no form; any other number is stored
                    // as is and saved at once.
                    if (selectedItem.FORM_FormNr == 0)
                        sampleDefinition.MACR_FormNr = null;
                    else
                        sampleDefinition.MACR_FormNr = selectedItem.FORM_FormNr;

                    repository.SavePendingChanges();
                }
            }
        }
    }
}
