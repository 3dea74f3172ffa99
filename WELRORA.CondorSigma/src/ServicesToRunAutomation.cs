/*
 * Keeps one process-wide automation Model together with its database-backed services, and wraps
 * them in static calls that prepare, show, run, pause, resume, save and export the current
 * automation. PrepareCurrentAutomation or PrepareCurrentAutomationAgain comes first, because it
 * loads the automation into the model. RunCurrentAutomation then opens the run window on the UI
 * thread and starts the run with it. The single run window is tracked in a static field that is
 * cleared only after the window closes, and RunWindowActive and ShowRunWindow rely on that field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using AutomationModel;
using AutomationModel.Entries;
using WELRORA.CondorSigma.Database;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma
{
    public static class ServicesToRunAutomation
    {
        #region members
        /// <summary>
        /// Shared by every call here. SetAutomation records the automation number that
        /// RunWindowActiveForAutomationNr later compares against.
        /// </summary>
        private static readonly IAutomationModelServices _automationModelServices = new AutomationModelServicesForDatabase();

        private static readonly Model _model = new Model();

        /// <summary>
        /// Non-null while a run window opened by ShowRunWindow is open, and for a short delay after
        /// it closes.
        /// </summary>
        private static Window runWindow;
        #endregion

        private static IEnumerable<IRemoteControlledLeadframeLoadEntry> GetRemotelyControlledLeadframeLoadEntries()
        {
            return _model?.GetRemotelyControlledLeadframeLoadEntries();
        }

        public static void PrepareCurrentAutomation(
            MACR_Automations automation,
            IDictionary<string, string> optionalStartParameters,
            ITester tester,
            MachineParameters machineParameters,
            IUserRightsEvaluator userRightsEvaluator,
            bool startedUnderRemoteControl)
        {
            if (automation == null) return;

            // An automation whose model object has not been built yet is first converted from its
            // database form. A conversion failure is reported, and preparation continues with
            // whatever MACR_Automation then holds.
            if (automation.MACR_Automation == null)
            {
                try
                {
                    ConvertAutomationFromDatabase.ConvertAutomation(automation, DataRepository.GetInstance(), _automationModelServices);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }

            // The services are configured with this automation, tester, wire-detect paths and user
            // rights before they are handed to the model together with the automation.
            _automationModelServices.SetAutomation(automation.MACR_AutomationName, automation.MACR_AutomationNr, tester);
            _automationModelServices.SetWireDetect(machineParameters.WireDetect, machineParameters.HalconDir, machineParameters.PictureDir);
            _automationModelServices.SetBaseControl(userRightsEvaluator);

            _model.SetCurrentAutomation(automation.MACR_Automation, tester, _automationModelServices);
            _model.SetStartedUnderRemoteControl(_model.GetCurrentAutomation(), startedUnderRemoteControl);
            // give the automation the slot number(s) to use (used with StartRemotelyControlledLoadFrame)
            if (optionalStartParameters != null)
            {
                if (optionalStartParameters.TryGetValue("SlotNumbers", out string parameterValue))
                {
                    // The value is a comma-separated list, so "1,3" gives [1, 3]. int.Parse throws
                    // on any entry that is not a number, and that exception leaves this method.
                    var slotNrs = new List<int>(parameterValue.Split(',').Select(int.Parse));

                    if (!Utils.IsNullOrEmpty(slotNrs))
                    {
                        var remotelyControlledLeadframeLoadEntries = GetRemotelyControlledLeadframeLoadEntries();
                        if (remotelyControlledLeadframeLoadEntries != null)
                        {
                            foreach (IRemoteControlledLeadframeLoadEntry remoteControlledLeadframeLoadEntry in remotelyControlledLeadframeLoadEntries)
                            {
                                // Every remote-controlled leadframe load entry of the current
                                // automation receives the same slot list.
                                remoteControlledLeadframeLoadEntry.SetRemotelyControlledSlotNumbers(slotNrs);
                            }
                        }
                    }
                }
            }
        }

        public static bool RunWindowActive()
        {
            if (runWindow != null)
                return true;

            return false;
        }

        /// <summary>
        /// True only when the services' current automation number equals the argument and a run
        /// window is open; with no automation number set, the result is false.
        /// </summary>
        public static bool RunWindowActiveForAutomationNr(int automationnr)
        {
            var automationNr = _automationModelServices.GetAutomationNr();
            if ((automationNr.HasValue) && (automationNr == automationnr))
                return RunWindowActive();
            return false;
        }

        /// <summary>
        /// An open window is reused, and restored if it is minimised, rather than a second one
        /// being created. A new window is shown and hooked to Closed so that the field is cleared
        /// later.
        /// </summary>
        public static Window ShowRunWindow(Window parentWindow)
        {
            if (runWindow != null)
            {
                if (runWindow.WindowState == WindowState.Minimized) runWindow.WindowState = WindowState.Normal;
            }
            else
            {
                runWindow = _model.GetAutomationRunWindow(parentWindow);
                if (runWindow != null)
                {
                    runWindow.Show();
                    runWindow.Closed += RunWindow_Closed;
                }
            }

            return runWindow;
        }
        /// <summary>
        /// Unhooks the handler first, then waits 250 ms on a background task before clearing the
        /// field, so RunWindowActive stays true during that delay.
        /// </summary>
        private static async void RunWindow_Closed(object sender, EventArgs e)
        {
            runWindow.Closed -= RunWindow_Closed;
            await TaskServices.RunTask("ServicesToRunAutomation.RunWindow_Closed", () =>
            {
                // allow the Dispose to work (wait for run to be stopped!!)
                System.Threading.Thread.Sleep(250);
            });
            runWindow = null;
        }

        public static Window RunCurrentAutomation(Window parentWindow)
        {
            Window retWindow = null;

            // must run show of window on same thread
            WpfControlExtensions.Invoke(() =>
            {
                try
                {
                    retWindow = ShowRunWindow(parentWindow);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            });

            // Called after Invoke returns, with the window kept in the static field.
            _model.RunCurrentAutomation(runWindow);

            return retWindow;
        }

        public static void RemotelyCloseRunAutomationWindow(Window runWindow)
        {
            _model.RemotelyCloseCurrentAutomationWindow(runWindow);
        }

        public static void PauseCurrentAutomation()
        {
            _model.PauseCurrentAutomation();
        }

        public static void ResumeCurrentAutomation()
        {
            _model.ResumeCurrentAutomation();
        }

        /// <summary>
        /// byteLength is the automation's size before the run. The save is skipped when a name is
        /// given that differs from the current automation's name, or when the model yields no
        /// bytes.
        /// </summary>
        public static void SaveCurrentAutomation(int byteLength, string automationName = null)
        {
            if (!string.IsNullOrEmpty(automationName))
            {
                // we require the same automation name!!
                Automation automation = _model.GetCurrentAutomation();
                if (automation != null && automation.AutomationName != automationName)
                    return;
            }

            var automationBytes = _model.GetCurrentAutomationByteArray();

            if (automationBytes == null)
                return;

            Trace.WriteLine($"Automation byte size to be saved {automationBytes.Length}");
            Trace.WriteLine($"Automation byte size before run {byteLength}");

            // a bit safety; Only save when automation is at least half the size it was originally
            if (automationBytes.Length > byteLength / 2)
            {
                // Example: with 1000 bytes before the run, the new bytes must exceed 500 (integer
                // division). Otherwise nothing is saved and only the trace message is written.
                _automationModelServices.SaveAutomation(automationBytes);
                return;
            }

            Trace.WriteLine("Automation save error! Automation with '" + automationName + "' is empty and cannot be saved after a run!");
        }

        /// <summary>
        /// Looks up the current automation in the repository by name and exports it using a
        /// temporary file path. It then deletes that temporary file and returns the file name the
        /// export reports.
        /// </summary>
        public static string ExportCurrentAutomation(IDataRepository repository)
        {
            Automation automation = _model.GetCurrentAutomation();
            var dbAutomation = repository.GetAutomationFromName(automation.AutomationName);
            string tempFilePath = System.IO.Path.GetTempFileName();
            var xmlFileName = repository.ExportAutomation(tempFilePath, dbAutomation, "", true);
            System.IO.File.Delete(tempFilePath);
            return xmlFileName;
        }

        public static void GetRunStatisticsFromAutomation(MACR_Automations automation, ITester tester, out bool automationAborted, out int totalNrOfMeasurements, out int totalNrFailedMeasLastRun)
        {
            _model.GetRunStatisticsFromAutomation(automation?.MACR_Automation, tester, out automationAborted, out totalNrOfMeasurements, out totalNrFailedMeasLastRun);
        }

        /// <summary>
        /// Unlike PrepareCurrentAutomation, this skips database conversion and service setup, so
        /// the services keep their earlier configuration. It always marks the run as started under
        /// remote control.
        /// </summary>
        public static void PrepareCurrentAutomationAgain(MACR_Automations automation, IDictionary<string, string> optionalStartParameters, ITester tester)
        {
            // start the wanted automation locally
            _model.SetCurrentAutomation(automation.MACR_Automation, tester, _automationModelServices);

            // local run but "started" from remote
            _model.SetStartedUnderRemoteControl(_model.GetCurrentAutomation(), true);

            // give the automation the slot number(s) to use (used with StartRemotelyControlledLoadFrame)
            if (optionalStartParameters != null)
            {
                if (optionalStartParameters.TryGetValue("SlotNumbers", out string parameterValue))
                {
                    var slotNrs = new List<int>(parameterValue.Split(',').Select(int.Parse));

                    if (!Utils.IsNullOrEmpty(slotNrs))
                    {
                        var remotelyControlledLeadframeLoadEntries = GetRemotelyControlledLeadframeLoadEntries();
                        if (remotelyControlledLeadframeLoadEntries != null)
                        {
                            foreach (IRemoteControlledLeadframeLoadEntry remoteControlledLeadframeLoadEntry in remotelyControlledLeadframeLoadEntries)
                            {
                                remoteControlledLeadframeLoadEntry.SetRemotelyControlledSlotNumbers(slotNrs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives callers direct access to the shared model.
        /// </summary>
        [SuppressMessage("ReSharper", "SA1202", Justification = "order in case of static class")]
        public static Model GetAutomationModel()
        {
            return _model;
        }
    }
}
