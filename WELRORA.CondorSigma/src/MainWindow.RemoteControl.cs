/*
 * Lets a remote host, and the operator through a few menu and button handlers, work with
 * automation recipes stored through _repository. Recipes can be listed, exported to bytes,
 * imported from bytes, deleted, selected and run. A recipe is selected first, by barcode, scanned
 * barcode or name, into automationRecipeToBeStartedByRemoteHost under syncObjectRemoteControl.
 * Metadata exchange, execution, pause, resume, result and export then all act on that shared
 * selection and throw when none exists. Running a recipe goes through ServicesToRunAutomation:
 * prepare on the UI thread, then run on a background task, tracking the run window through
 * runautomationwindow and runwindowclosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using System.Resources;
using System.Collections;
using System.IO.Compression;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using System.Text;
using AutomationModel;
using System.ComponentModel.Design;
using System.Runtime.Remoting.Contexts;
using System.Runtime.InteropServices.ComTypes;
using WELRORA.Wpf.ControlLibrary;
using System.Security.Principal;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable, IRecipeExecutionEngine, IUserRightsEvaluator, IMEFCompositionRoot,
        IUserControlWithAuthorisations, ICalibrationPropertiesProvider
    {
        private void BtnRestoreDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Logs the operator action before anything else, so the click is recorded even when
            // the dialog is cancelled or the restore fails.
            Utils45.OperatorLogSend(this);
            try
            {
                // The folder browser opens in the automatic backups directory, and the chosen
                // folder is the restore source.
                using (System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog()
                {
                    SelectedPath = MachineParameters.AutomaticBackupsDir,
                })
                {
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The restore runs inside a modal please-wait window, so the operator
                        // cannot use the main window while the database is replaced.
                        new WindowModalPleaseWait(this, "Restoring database").doAction(() =>
                        {
                            Utils.ReportProgress($"Restoring the database from '{fd.SelectedPath}' ...");
                            // Errors are handled inside the action, so a failed restore skips the
                            // reconnect and does not reach the outer catch.
                            try
                            {
                                RestoreDatabase(fd.SelectedPath);
                                Utils.ReportProgress($"The database has been restored from '{fd.SelectedPath}'");
                                // Reconnecting and resetting the application follows the restore
                                // so that the running program works against the restored data.
                                ReconnectDatabaseAndResetApplication();
                            }
                            catch (Exception ex)
                            {
                                ex.HandleException();
                            }
                        });
                    }
                }
            }
            catch (Exception ex) { ex.HandleException(); }
        }

        private void BtnSystemChecks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Shows the system checks control in a simple closable window as a modal dialog;
                // any failure is passed to the shared exception handler.
                Utils.GetSimpleWindowClose("System checks", new UserControlSystemChecks(), this, true).ShowDialog();
            }
            catch (Exception ex) { ex.HandleException(); }
        }

        private void ShowBuzzerWindow(string message)
        {
            const double durationInSeconds = 1.0;

            // Starts the buzzer for one second before the window is shown, so the sound is not
            // delayed by building the dialog.
            Buzzer.Buzz(durationInSeconds);
            // The window is built and shown through Invoke because WPF windows must be created on
            // the UI thread, and callers may be on another thread.
            this.Invoke(() =>
            {
                WindowBuzzer buzzer = new WindowBuzzer(message, this);
                // When the operator closes the buzzer window, Buzz is called with 0.0; an error
                // there is handled so it does not escape the Closed event.
                buzzer.Closed += (object s, EventArgs ea) =>
                {
                    try
                    {
                        Buzzer.Buzz(0.0);
                    }
                    catch (Exception ex) { ex.HandleException(); }
                };
                buzzer.ShowDialog();
            });
        }

        private void ShowMessagesWindow()
        {
            // QueueInvoke queues the work to the UI thread, so this method can be called from any
            // thread and returns without waiting.
            this.QueueInvoke(() =>
            {
                try
                {
                    // The messages window is created once and reused. Later calls only make it
                    // visible again instead of opening a second instance.
                    if (windowSystemMessages == null)
                    {
                        windowSystemMessages = new WindowMessages(Errors, systemStateManager)
                        {
                            Owner = this
                        };
                        windowSystemMessages.Show();
                    }
                    else
                        windowSystemMessages.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception ex)
                {
                    // Failures here are only traced, not reported through HandleException.
                    System.Diagnostics.Trace.WriteLine(ex.DescribeException());
                }
            });
        }


        /// <summary>
        /// Builds one AutomationRecipe per stored automation, with a selection criterion taken from
        /// the relevant piece of its barcode. Returns null, not an empty list, when no automations
        /// exist.
        /// </summary>
        public List<AutomationRecipe> GetRecipes()
        {
            List<MACR_Automations> automations = _repository.GetAllAutomations();
            if (automations.Count() == 0) return null;

            List<AutomationRecipe> automationRecipes = new List<AutomationRecipe>();
            foreach (MACR_Automations a in automations)
                automationRecipes.Add(new AutomationRecipe
                {
                    Index = a.MACR_AutomationNr,
                    Name = a.MACR_AutomationName,
                    Barcode = a.MACR_BarCode,
                    SelectionCriterium = _repository.GetRelevantPieceOfBarcode(a.MACR_BarCode)
                });
            // Duplicates are removed according to AutomationRecipe's own equality before the list
            // is returned.
            return automationRecipes.Distinct().ToList();
        }

        /// <summary>
        /// Exports the automation with the given name to fileName. The notes embed the tester's
        /// serial number so the exported file records which tester it came from.
        /// </summary>
        public void StoreRecipe(string fileName, string recipeName)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}(fileName: '{fileName}'), recipeName: '{recipeName}'");

            string notes = $"WELRORA Automation recipe from tester with S/N '{Tester.SerialNumber}'";
            MACR_Automations automation = _repository.GetAutomationFromName(recipeName);
            _repository.ExportAutomation(fileName, automation, notes);
        }

        /// <summary>
        /// Returns a recipe as bytes by exporting it to a temporary .autom file and reading the
        /// file back.
        /// </summary>
        public byte[] GetRecipeByName(string recipeName)
        {
            string temporaryFileName = Utils.GetTempFileName(".autom");
            try
            {
                StoreRecipe(temporaryFileName, recipeName);
                byte[] recipe = File.ReadAllBytes(temporaryFileName);
                Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{nameof(recipeName)}' = {recipeName}, {recipe.Length} [bytes])");
                return recipe;
            }
            finally
            {
                // The temporary file is deleted in finally, so it is removed whether the export or
                // the read succeeds or throws.
                File.Delete(temporaryFileName);
            }
        }

        /// <summary>
        /// Mirrors GetRecipeByName: the received bytes are written to a temporary .autom file,
        /// because the repository imports from a file path.
        /// </summary>
        public void UploadRecipeToImport(string recipeName, byte[] recipe)
        {
            string temporaryFileName = Utils.GetTempFileName(".autom");
            try
            {

                File.WriteAllBytes(temporaryFileName, recipe);
                _repository.ImportAutomation(temporaryFileName, false, recipeName, true);
            }
            finally
            {
                // Deletes the temporary file even when the import throws.
                File.Delete(temporaryFileName);
            }
        }

        /// <summary>
        /// Passes the deletion straight to the repository; nothing here checks that the name
        /// exists.
        /// </summary>
        public void DeleteRecipeByName(string recipeName)
        {
            _repository.DeleteRecipeByName(recipeName);
        }

        public void ClearAllRecipes()
        {
            // Removes every stored automation through the repository.
            _repository.DeleteAllAutomations();
        }

        /// <summary>
        /// Returns the methods of the named automation as IMethodExport entries, or null when the
        /// repository returns no method list.
        /// </summary>
        public List<IMethodExport> GetKeyParameters(string recipeName)
        {
            Utils45.LogFunctionCall($"{nameof(recipeName)}: {recipeName}");

            MACR_Automations automation = _repository.GetAutomationFromName(recipeName);
            List<IMethod> methods = _repository.GetAllMethodsOfAutomation(automation);
            if (methods == null)
                return null;

            List<IMethodExport> keyParameters = new List<IMethodExport>();
            foreach (IMethod m in methods)
            {
                // Null entries in the method list are skipped.
                if (m != null)
                {
                    var mExport = m as IMethodExport;
                    keyParameters.Add(mExport);
                }
            }

            return keyParameters;
        }

        /// <summary>
        /// Resolves an automation record according to the selection mode. The out parameter returns
        /// the barcode actually used, or null when the selection was by name or no mode applies.
        /// </summary>
        private MACR_Automations GetAutomation(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium, string testerSerialNr, out string barcodeUsedForSelection)
        {
            Trace.WriteLine($" {nameof(GetAutomation)}({nameof(selectAutomationRecipyBy)}: {selectAutomationRecipyBy}, {nameof(selectionCriterium)}: '{selectionCriterium}', {nameof(testerSerialNr)}: '{testerSerialNr}')");

            switch (selectAutomationRecipyBy)
            {
                case SelectAutomationRecipyBy.BarCode:
                    barcodeUsedForSelection = selectionCriterium;
                    return _repository.GetAutomationFromBarcode(selectionCriterium, testerSerialNr);
                // Opens a modal barcode scan dialog and waits for it. The scanned value then both
                // selects the automation and becomes the reported barcode.
                case SelectAutomationRecipyBy.ScanBarCode:
                    WindowManualBarcodeScan windowManualBarcodeScan = new WindowManualBarcodeScan(this);
                    windowManualBarcodeScan.ShowDialog();
                    var barcodeScanned = windowManualBarcodeScan.BarcodeScanned;
                    barcodeUsedForSelection = barcodeScanned;
                    return _repository.GetAutomationFromBarcode(barcodeScanned, testerSerialNr);
                // Selection by name ignores the tester serial number; only the barcode lookups
                // filter on it.
                case SelectAutomationRecipyBy.Name:
                    barcodeUsedForSelection = null;
                    return _repository.GetAutomationFromName(selectionCriterium);
                case SelectAutomationRecipyBy.None:
                // None and any unknown value give no automation, which makes
                // SelectRecipeForExecution throw CannotFindAutomationRecipeException.
                default:
                    barcodeUsedForSelection = null;
                    return null;
            }
        }

        /// <summary>
        /// Only selection by name can count as already selected. Barcode modes always give false
        /// and so always query the repository again.
        /// </summary>
        private bool AutomationAlreadySelected(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium)
        {
            return
                selectAutomationRecipyBy == SelectAutomationRecipyBy.Name &&
                AutomationAlreadySelected(selectionCriterium);
        }

        /// <summary>
        /// Compares the given name with the automation currently loaded in the automation model. A
        /// missing model or current automation yields false.
        /// </summary>
        private bool AutomationAlreadySelected(string automationName)
        {
            if (automationName == null) return false;

            var currentAutomationWithMacro = ServicesToRunAutomation.GetAutomationModel()?.GetCurrentAutomation();
            return currentAutomationWithMacro?.AutomationName == automationName;
        }

        /// <summary>
        /// Saves the remotely selected automation as the current automation, but only when a
        /// selection exists and its MACR_Automation content has a non-zero length. That length is
        /// passed as the key.
        /// </summary>
        private void SaveRemotelySelectedAutomation()
        {
            if (automationRecipeToBeStartedByRemoteHost == null) return;

            int currentKey = automationRecipeToBeStartedByRemoteHost.MACR_Automation.Length;
            if (currentKey > 0)
            {
                ServicesToRunAutomation.SaveCurrentAutomation(currentKey, automationRecipeToBeStartedByRemoteHost.MACR_AutomationName);
            }
        }

        public void SelectRecipeForExecution(SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium)
        {
            Trace.WriteLine($" {nameof(SelectRecipeForExecution)}({nameof(selectAutomationRecipyBy)}: {selectAutomationRecipyBy}, {nameof(selectionCriterium)}: '{selectionCriterium}')");
            // The lock serialises selection with metadata exchange, execution and export, which
            // read and write the same automationRecipeToBeStartedByRemoteHost field.
            lock (syncObjectRemoteControl)
            {
                var sameAutomationAlreadySelected = AutomationAlreadySelected(selectAutomationRecipyBy, selectionCriterium);

                if (!sameAutomationAlreadySelected)
                {
                    // The previous selection is saved before a different one replaces it.
                    // Re-selecting the automation that is already current skips the save.
                    SaveRemotelySelectedAutomation();
                }

                // Example: selecting by name "X" while "X" is the current automation and a
                // selection exists keeps the existing record. Selecting by barcode always
                // refetches, because AutomationAlreadySelected is false for barcode modes.
                if (automationRecipeToBeStartedByRemoteHost == null || !sameAutomationAlreadySelected)
                {
                    // The tester serial number filters the barcode lookup only when
                    // MachineParameters.FilterOnTester is set. Otherwise, or without a tester,
                    // null is passed.
                    string testerSerialNumber = MachineParameters.FilterOnTester ? Tester?.SerialNumber : null;
                    Utils.ReportProgress("Getting Automation during selectRecipe for exceution");
                    automationRecipeToBeStartedByRemoteHost = GetAutomation(selectAutomationRecipyBy, selectionCriterium, testerSerialNumber, out string barcodeUsedForSelect);
                    // The barcode used for selection is kept in the automation model cache, and
                    // set to null for name selection, so a later start sees the barcode of this
                    // selection.
                    AutomationModel.CacheUsedToSolveStructuralAccessProblems.BarcodeUsedToStartAutomation = barcodeUsedForSelect;
                    Utils.ReportProgress($"Selected automation '{automationRecipeToBeStartedByRemoteHost?.MACR_AutomationName}'");
                }

                // After a lookup that found nothing, the method throws instead of leaving a null
                // selection for later calls.
                if (automationRecipeToBeStartedByRemoteHost == null)
                    throw new CannotFindAutomationRecipeException($"Automation/Recipe '{selectionCriterium}' not found", SigmaInterfaceApplicationErrors.ProtectedAccessNoMethod);
            }
        }

        public void ExchangeMetaData(IRemoteOnline remoteOnline, string formName, IDictionary<string, string> metadata)
        {
            lock (syncObjectRemoteControl)
            {
                System.Text.StringBuilder sb = new StringBuilder();
                sb.Append($"{nameof(formName)}: '{formName}'");
                sb.Append($", {nameof(metadata)}: {Utils.ToString(metadata)}");
                Utils45.LogFunctionCall(sb.ToString());

                // Metadata can only be exchanged after a recipe has been selected.
                if (automationRecipeToBeStartedByRemoteHost == null)
                {
                    throw new RemotelyExecutableRecipeException($"No recipe has yet been selected", ApplicationErrors.NoValidRecipeSelected);
                }

                _automationModelServices.RemoteHostParameters = new RemoteHostParameters
                {
                    RemoteOnline = remoteOnline,
                    FormName = formName,
                    FormKeyValuePairs = metadata
                };    // MIND: position must be AFTER selection of automationRecipeToBeStartedByRemoteHost!!!


                // Without a remote host, only the parameters are stored and nothing is reported
                // back.
                if (remoteHost != null)
                {
                    try
                    {
                        // Each method of the selected automation that implements IMethodExport is
                        // reported to the remote host. Other methods are skipped.
                        List<IMethod> methodsOfAutomation = _repository.GetAllMethodsOfAutomation(automationRecipeToBeStartedByRemoteHost);
                        if (methodsOfAutomation != null)
                        {
                            foreach (IMethod m in methodsOfAutomation)
                            {
                                var mExport = m as IMethodExport;
                                if (mExport != null)
                                {
                                    remoteHost.ReportMethodParameters(mExport);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reporting failures are handled here, so the call still succeeds with the
                        // remote host parameters already stored.
                        ex.HandleException();
                    }
                }
            }
        }

        public void ExecuteSelectedRecipe(IRemoteOnline remoteOnline, IDictionary<string, string> optionalStartParameters)
        {
            // Holds the remote control lock for the checks and the UI-thread preparation. The run
            // itself starts on a separate task.
            lock (this.syncObjectRemoteControl)
            {
                Utils45.LogFunctionCall($"{nameof(optionalStartParameters)}: {Utils.ToString(optionalStartParameters)}");

                if (automationRecipeToBeStartedByRemoteHost == null)
                {
                    throw new RemotelyExecutableRecipeException($"No valid recipe has been selected", ApplicationErrors.NoValidRecipeSelected);
                }

                // A null remoteOnline skips the online check, so a caller without a remote
                // connection can start a run even when the tester is not OnlineRemote.
                if (remoteOnline != null && !Tester.OnlineRemote)
                {
                    throw new RemotelyExecutableRecipeException($"Cannot start execution of recipe, tester is not {nameof(Tester.OnlineRemote)}", ApplicationErrors.TesterNotOnlineRemote);
                }

                // Saves the selection as the current automation before preparing it.
                SaveRemotelySelectedAutomation();
                WpfControlExtensions.Invoke(new Action(() =>
                {
                    bool prepared = false;
                    // Shows the wait cursor while closing and preparing, and resets it in finally
                    // even when preparation throws.
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        // A run window whose Closed event has set the flag is forgotten here, so
                        // it is not closed a second time.
                        if (runwindowclosed)
                        {
                            runautomationwindow = null;
                            runwindowclosed = false;
                        }
                        // A previous run window that is still known is closed remotely. The flag
                        // is set so the background task below drops the stale reference.
                        if (runautomationwindow != null)
                        {
                            ServicesToRunAutomation.RemotelyCloseRunAutomationWindow(runautomationwindow);
                            runwindowclosed = true;
                        }

                        // If the selected automation is already the current one, it is prepared
                        // again with the new start parameters rather than loaded from scratch.
                        if (AutomationAlreadySelected(automationRecipeToBeStartedByRemoteHost.MACR_AutomationName))
                        {
                            ServicesToRunAutomation.PrepareCurrentAutomationAgain(automationRecipeToBeStartedByRemoteHost, optionalStartParameters, _tester);
                        }
                        else
                        {
                            ServicesToRunAutomation.PrepareCurrentAutomation(automationRecipeToBeStartedByRemoteHost, optionalStartParameters, _tester, MachineParameters, this, true);
                        }
                        // Set only after closing and preparing have succeeded; any exception
                        // leaves it false and no run is started.
                        prepared = true;
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;


                        // The run is started on a background task from the finally block, only
                        // when closing the previous run window and preparing the automation
                        // succeeded.
                        if (prepared)
                        {
                            TaskServices.RunTask("RunCurrentAutomation", () =>
                            {
                                if (runwindowclosed)
                                {
                                    runautomationwindow = null;
                                    runwindowclosed = false;
                                }

                                // The window returned by the run is stored so that the next
                                // execution can close it.
                                runautomationwindow = ServicesToRunAutomation.RunCurrentAutomation(this);

                                runautomationwindow.Closed += (object s, EventArgs e) =>
                                {
                                    // Closing the run window only marks it closed; the reference
                                    // is cleared at the next execution or run start.
                                    runwindowclosed = true;
                                };


                            });
                        }
                    }
                }));

            }
        }

        /// <summary>
        /// Reads the run statistics of the selected automation. Example: 10 tests with 2 failures
        /// gives "Failures: 2/10". It throws if the run was aborted, and returns "Result contents
        /// unknown" when nothing is selected.
        /// </summary>
        public string GetRecipeExecutionResult()
        {
            if (automationRecipeToBeStartedByRemoteHost != null)
            {
                ServicesToRunAutomation.GetRunStatisticsFromAutomation(automationRecipeToBeStartedByRemoteHost, this._tester, out bool aborted, out int tests, out int failures);
                if (aborted)
                {
                    throw new RemotelyExecutableRecipeException($"Execution of automation (recipe) has been aborted", ApplicationErrors.AutomationAborted);
                }

                return $"Failures: {failures}/{tests}";
            }

            return "Result contents unknown";
        }

        /// <summary>
        /// Same selection and OnlineRemote checks as execution, but without the remote control
        /// lock; the pause acts on the current automation.
        /// </summary>
        public void PauseSelectedRecipe(IRemoteOnline remoteOnline)
        {
            if (automationRecipeToBeStartedByRemoteHost == null)
            {
                throw new RemotelyExecutableRecipeException($"No valid recipe has been selected", ApplicationErrors.NoValidRecipeSelected);
            }

            if (remoteOnline != null && !Tester.OnlineRemote)
            {
                throw new RemotelyExecutableRecipeException($"Cannot pause selected recipe, tester is not {nameof(Tester.OnlineRemote)}", ApplicationErrors.TesterNotOnlineRemote);
            }

            ServicesToRunAutomation.PauseCurrentAutomation();
        }

        public void ResumeSelectedRecipe(IRemoteOnline remoteOnline)
        {
            if (automationRecipeToBeStartedByRemoteHost == null)
            {
                throw new RemotelyExecutableRecipeException($"No valid recipe has been selected", ApplicationErrors.NoValidRecipeSelected);
            }

            if (remoteOnline != null && !Tester.OnlineRemote)
            {
                throw new RemotelyExecutableRecipeException($"Cannot resume selected recipe, tester is not {nameof(Tester.OnlineRemote)}", ApplicationErrors.TesterNotOnlineRemote);
            }

            // Resuming is refused with error code 0 while a fitted light curtain reports unsafe.
            // Without a light curtain, the run resumes with no safety check.
            if (_tester.LightCurtain != null)
            {
                if (_tester.LightCurtain.IsSafe())
                    ServicesToRunAutomation.ResumeCurrentAutomation();
                else
                    throw new RemotelyExecutableRecipeException($"Cannot resume selected recipe, light curtain is not safe", 0);
            }
            else
                ServicesToRunAutomation.ResumeCurrentAutomation();
        }

        /// <summary>
        /// Under the lock, requires a selection, then exports the automation currently held by
        /// ServicesToRunAutomation rather than reading the selected record directly.
        /// </summary>
        public string ExportSelectedRecipe()
        {
            lock (this.syncObjectRemoteControl)
            {
                if (automationRecipeToBeStartedByRemoteHost == null)
                {
                    throw new RemotelyExecutableRecipeException($"No valid recipe has been selected", ApplicationErrors.NoValidRecipeSelected);
                }

                return ServicesToRunAutomation.ExportCurrentAutomation(this._repository);
            }
        }

        public void IndicateAutomationUnderRemoteControl(bool underRemoteControl)
        {
            if(underRemoteControl)
            {
                // BeginInvoke queues the tab change on the UI thread without waiting. The current
                // sub-tab is remembered so it can be restored later.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    indexPreviousSubTabAutomation = TabcontrolAutomation.SelectedIndex;  // save selection in gui
                    TabcontrolAutomation.SelectedIndex = 2;                         // select 'remote' tab in GUI
                }));
            }
            else
            {
                // Restores the remembered sub-tab only when its index is non-zero. A saved index
                // of 0 leaves whichever tab is currently shown.
                if (indexPreviousSubTabAutomation != 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        TabcontrolAutomation.SelectedIndex = indexPreviousSubTabAutomation;    // restore tab selection in GUI
                    }));
                }
            }
        }

        private void TabControlServiceScreen_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Disposes the wire detection, the pluggable device factory and the textual state timer.
        /// The last two are nulled, so a second call skips them.
        /// </summary>
        public void Dispose()
        {
            this.WireDetect?.Dispose();
            pluggableDeviceFactory?.Dispose();
            pluggableDeviceFactory = null;
            textualStateTimer?.Dispose();
            textualStateTimer = null;
        }

        private void MiTestRunningUnderRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private async void MiLogAllAutomationsThatShouldBeConverted_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The scan runs on a thread-pool task so that the repository queries do not block
                // the UI thread. Awaiting it lets exceptions reach the catch below.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    var automationsMetaData = _repository.GetAllAutomations();
                    var listOfAutomationsToBeExported = new List<string>();
                    foreach (var a in automationsMetaData)
                    {
                        // Automation object is not retrieved by method _repository.GetAllAutomations -> "conversion from RecipeFile to SPCDatabase" necessary
                        if (a.MACR_Automation == null && _repository.CheckIfAutomationEntriesExistForAutomation(a.MACR_AutomationNr))
                        {
                            listOfAutomationsToBeExported.Add(a.MACR_AutomationName);
                        }
                    }

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (var s in listOfAutomationsToBeExported)
                    {
                        // Each name is quoted and followed by a comma and space. Example: A and B
                        // give "'A', 'B', ", trailing separator included.
                        sb.Append($"'{s}', ");
                    }
                    string completeString = sb.ToString();
                    Trace.WriteLine($"Automations that should be exported: {completeString}");
                });
            }
            catch (Exception ex) { ex.HandleException(); }
        }

        private void MiManuallyControlLaunchableAssembly_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The menu item's DataContext supplies the launchable assembly. Clicks from other
                // senders or data contexts do nothing.
                if (sender is MenuItem menuItem &&
                    menuItem.DataContext is ILaunchableAssembly launchableAssembly)
                {
                    // The assembly's user control is shown in a non-modal window titled with its
                    // name, so the main window stays usable.
                    Utils.GetSimpleWindowClose(launchableAssembly.Name, launchableAssembly.UserControl, this, true).Show();
                }
            }
            catch (Exception ex) { ex.HandleException(); }
        }

        private void MiConvertBuildNumber_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MiTestBuzzer_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MiCreateExportClearImportErrorOverrides_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MiRunGarbageCollector_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
