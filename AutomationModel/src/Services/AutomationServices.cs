/*
 * Runs automations on a tester as background tasks, with joystick buttons disabled. Around each
 * run, the tester's lower limit and spread state are saved and later restored. A static flag makes
 * that restore happen at most once per save. The class also finishes samples: it takes or moves
 * pictures, grades, closes and clears sample numbers. It starts new samples through forms, using
 * prefilled values kept per form number in a static dictionary that is reset at the start of every
 * run. Stopping an automation is handled too: motion is halted, the stage returns to a safe
 * position, and state flags are reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Services
{
    public static class AutomationServices
    {
        #region private fields

        /// <summary>
        /// Set by RememberStartStatus and cleared by RestoreStartStatus, so a restore without a
        /// preceding remember does nothing.
        /// </summary>
        private static bool _startStatusStored;

        #endregion privatefields

        #region public methods

        /// <summary>
        /// Set new camera settings in this form
        /// </summary>
        public static Task CameraSettings(ITester tester, CameraSettingsEntry entry, Window parentWindow, string functionName, CancellationToken cancellationToken)
        {
            // Runs inside the automation wrapper below. It returns early, before any stage
            // movement, when no camera exists for the entry's position. The starting stage
            // position is kept so it can be restored after the dialog.
            var action = new Action(() =>
            {
                var primaryPosition = tester.CurrentStagePosition;
                var cam = tester.CameraFromStagePosition(entry.CameraPosition);
                if (cam == null)
                {
                    return;
                }
                // The entry's stored exposure is applied to the camera before the dialog opens, so
                // the user starts from those values.
                TesterServices.AppliedCameraExposure(cam, entry.CameraExposure, "Applying current exposure settings from camera setting to camera with serial number: " + cam?.SerialNumber);
                if (tester.CurrentStagePosition != entry.CameraPosition)
                {
                    tester.ToStagePosition(entry.CameraPosition);
                }
                    // The dialog is built on the UI thread. ShowDialog blocks until the window
                    // closes, and only then are the camera's exposure and focus area read back
                    // into the entry, so the user's edits are captured. Exceptions here are
                    // handled inside, so the stage still returns to its starting position
                    // afterwards.
                    WELRORA.UtilsManaged.WpfControlExtensions.Invoke(() =>
                    {
                        try
                        {
                            // Column 0 holds the live preview; column 1 has a fixed width of 160
                            // for the parameter panel.
                            Grid grid = new Grid { Height = 700 };
                            grid.ColumnDefinitions.Add(new ColumnDefinition());
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160.0) });
                            grid.Height = 700;

                            var preview = cam.GetUIElementCameraPreview(null, null);
                            Viewbox previewbox = new Viewbox { Margin = new Thickness(3.0), Child = preview };
                            previewbox.SetValue(Grid.ColumnProperty, 0);
                            grid.Children.Add(previewbox);

                            var parameters = cam.GetUIElement_Exposure_Lights_Resolution();
                            if (parameters != null)
                            {
                                parameters.SetValue(Grid.ColumnProperty, 1);
                                grid.Children.Add(parameters);
                            }

                            Window win = Utils.GetSimpleWindowClose("Camera parameters for camera entry", grid, null, true);
                            win.Height = 800;
                            win.Width = 1300;
                            win.ResizeMode = ResizeMode.NoResize;
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win.ShowDialog();

                            entry.CameraExposure = cam.GetExposureParameters();
                            entry.CameraFocusArea = cam.FocusArea;
                        }
                        catch (Exception ex)
                        {
                            ex.HandleException();
                        }
                    });
                // The stage is moved back only if it actually left its starting position.
                if (primaryPosition != tester.CurrentStagePosition)
                {
                    tester.ToStagePosition(primaryPosition);
                }
            });
            return WrapAroundRunningAutomationWithJoysticksDisabled(tester, functionName, cancellationToken, action);
        }


        /// <summary>
        /// Nesting order: the task named functionName runs the joystick-disable wrapper, which runs
        /// the action through the tester's PerformAutomationAction with the cancellation token.
        /// </summary>
        public static Task WrapAroundRunningAutomationWithJoysticksDisabled(ITester tester, string functionName, CancellationToken cancellationToken, Action action)
        {
            return TaskServices.RunTask(functionName, () =>
            {
                tester.GetJoystickButtonFuctionalityHandler().WrapAroundJoysticksButtonsDisabledForTestScreen(() =>
                {
                    tester.PerformAutomationAction(action, true, cancellationToken);
                });
            });
        }

        private static void EvaluateNrOfAutomations(ITester tester, long nrOfAutomations)
        {
            // Only testers implementing IHasMaintenanceTasks are asked for their maintenance
            // tasks; other testers are skipped.
            var maintainableTester = tester as IHasMaintenanceTasks;

            if (maintainableTester == null)
            {
                return;
            }

            maintainableTester.GetMaintenanceTasks();
        }

        private static void ExecuteAutomation(IndexedAutomationEntryContainer automation, ITester tester, RunSettings runsettings)
        {
            // The post-increment passes the count before this run and then raises the stored
            // setting by one, for example 41 is passed and the setting becomes 42.
            EvaluateNrOfAutomations(tester, Properties.Settings.Default.NrOfAutomations++);
            try
            {
                (runsettings.RemoteHostParameters?.RemoteOnline as IRemoteHost)?.ReportProcessStarted();
                // The remote host, when present as IRemoteHost, is told the process started before
                // the automation executes.
                automation.Execute(false);
            }
            catch (SubstrateLoadingException e) when (e.DoNotUnloadAutomatically)
            {
                // A substrate loading exception that must not trigger an automatic unload is
                // rethrown without marking an error here. PerformRunAutomation's catch then sets
                // ErrorOccurred and rethrows it.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is swallowed after handling. Clearing IsContinuous makes the
                // run loop in PerformRunAutomation stop after this pass.
                runsettings.ErrorOccurred = true;
                runsettings.IsContinuous = false;
                e.HandleException();
            }
        }

        private static void RememberStartStatus(ITester tester, RunSettings runsettings)
        {
            // The current lower limit is saved and then cleared for the run. Spread records
            // whether the measurement unit sits between two sensors; a null unit counts as not
            // spread.
            runsettings.LowerLimitBeforeRun = tester.GetLowerLimit();
            tester.ClearLowerLimit();
            runsettings.Spread = tester.MeasurementUnit?.InBetween2Sensors == true;
            _startStatusStored = true;
        }

        private static void RestoreStartStatus(ITester tester, RunSettings runsettings)
        {
            if (!_startStatusStored)
            {
                return;
            }

            // A null saved limit means the tester had none, so any limit set during the run is
            // cleared; a saved value is put back.
            if (!runsettings.LowerLimitBeforeRun.HasValue)
            {
                if (tester.GetLowerLimit().HasValue)
                {
                    tester.ClearLowerLimit();
                }
            }

            if (runsettings.LowerLimitBeforeRun.HasValue)
            {
                tester.SetLowerlimit(runsettings.LowerLimitBeforeRun.Value);
            }

            // Spread state is re-applied only when the stage is away from the tool position and
            // the current state differs. For example, if Spread was true before the run and the
            // unit is now not between sensors, Spread is called.
            if (tester.CurrentStagePosition != StagePosition.ToolPosition &&
                tester.MeasurementUnit?.InBetween2Sensors != runsettings.Spread)
            {
                if (runsettings.Spread)
                {
                    TesterServices.Spread(tester, runsettings);
                }
                else
                {
                    TesterServices.UnSpread(tester, runsettings);
                }
            }

            // Clearing the flag makes a later call, such as from StopAutomation, return
            // immediately.
            _startStatusStored = false;
        }


        public static void PerformRunAutomation(ITester tester, IndexedAutomationEntryContainer indexedautomation, string automationName, RunSettings runsettings, bool skipTestMode, CancellationToken cancellationToken)
        {
            // The light curtain is turned on first, and the start status is remembered before the
            // try, so the finally block always has saved values to restore.
            tester.LightCurtain?.TurnOn();
            RememberStartStatus(tester, runsettings);
            try
            {
                runsettings.BaseControl?.ResetRunStatistics();

                // Prefilled form values from a previous run are discarded, so NewSample starts
                // from empty values per form.
                ResetPrefilledFormValues();

                runsettings.RunAutomationMessage = $"Running automation '{automationName}'";
                runsettings.CancellationToken = cancellationToken;

                tester.EnableCalibrationMode(false, true);
                tester.ApplySensorFilter(false);

                // Only when tests are not skipped does the stage move to the tool position first,
                // at the configured safe Z height.
                if (!skipTestMode)
                {
                    //going to tool position before starting
                    if (!tester.IsAtToolPosition)
                    {
                        tester.ToStagePosition(StagePosition.ToolPosition, runsettings.SafeZHeight);
                    }
                }

                runsettings.SkipTestMode = skipTestMode;
                runsettings.RunAutomationMessage = $"Run continuously = {runsettings.IsContinuous}, skip tests = {skipTestMode}";
                var runCounter = 0;
                // The loop always runs at least once. It stops when the run is not continuous,
                // which includes after a handled error, or when cancellation is reported.
                // runCounter counts passes in this call, while RunNr comes from storage. Between
                // passes the automation may pause and statistics are reset.
                do
                {
                    runsettings.RunAutomationMessage = $"Running automation for the {++runCounter}-th time. Total runs: {runsettings.RunAutomationStorage.RunNr}";
                    ExecuteAutomation(indexedautomation, tester, runsettings);
                    if (!runsettings.IsContinuous || runsettings.CancelAutomation())
                    {
                        break;
                    }

                    indexedautomation.PauseIfRequested();
                    runsettings.BaseControl?.ResetRunStatistics();
                } while (!runsettings.CancelAutomation());
            }
            catch (Exception ex)
            {
                // Only exceptions rethrown by ExecuteAutomation reach this point; they are marked
                // as an error and propagated.
                runsettings.ErrorOccurred = true;
                throw;
            }
            finally
            {
                runsettings.RunAutomationMessage = $"Automation '{automationName}' ended";
                runsettings.RunAutomationMessage.ReportProgress();
                // During an abort, the start status is not restored and the remote host is neither
                // told to unload nor given a report.
                if (!tester.AbortInProgress)
                {
                    RestoreStartStatus(tester, runsettings);
                    try
                    {
                        var remoteHost = runsettings.RemoteHostParameters;
                        // Only for runs started under remote control: an IRemoteHost may request
                        // an unload and then receives a stopped or completed report depending on
                        // ErrorOccurred. A RemoteOnline object of another kind always causes an
                        // unload.
                        if (remoteHost != null && runsettings.StartedUnderRemoteControl)
                        {
                            var remoteOnline = remoteHost.RemoteOnline;
                            if (remoteOnline != null)
                            {
                                var remoteHost2 = remoteOnline as IRemoteHost;
                                if (remoteHost2 != null)
                                {
                                    if (remoteHost2.WhenProcessFinishedUnloadAutomatically)
                                    {
                                        tester.UnloadSubstrate(ignoreUnloadErrors: false, unloadToSubstratePosition: false);
                                    }

                                    if (runsettings.ErrorOccurred)
                                    {
                                        remoteHost2.ReportProcessingStopped();
                                    }
                                    else
                                    {
                                        remoteHost2.ReportProcessingCompleted();
                                    }
                                }
                                else
                                {
                                    tester.UnloadSubstrate(ignoreUnloadErrors: false, unloadToSubstratePosition: false);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures while reporting or unloading are handled here, so they do not
                        // replace an exception already leaving the try block.
                        ex.HandleException();
                    }
                }
            }
        }

        public static Task RunAutomation(ITester tester, IndexedAutomationEntryContainer indexedautomation, string automationName, RunSettings runsettings, string functionName, bool skipTestMode, CancellationToken cancellationToken)
        {
            // The token is stored before the task starts. The task is named after the calling
            // function, while functionName is only logged when the background work begins.
            runsettings.CancellationToken = cancellationToken;

            string callingFunctionName = Utils45.GetNameOfCallingFunction();

            return WrapAroundRunningAutomationWithJoysticksDisabled(tester, callingFunctionName, cancellationToken, () =>
            {
                Utils45.LogStartBackgroundTask(functionName);
                PerformRunAutomation(tester, indexedautomation, automationName, runsettings, skipTestMode, cancellationToken);
            });
        }
        
        /// <summary>
        /// For each sample number, temporary picture files matching the sample's pattern are looked
        /// up in PicturePath. Each file with a positive measurement number parsed from its name is
        /// copied over its target name and then deleted. The method returns true if at least one
        /// file was moved.
        /// </summary>
        private static bool CopyPicturesBeforeTestDuringClose(List<int> sampleNumbers, RunSettings runsettings)
        {
            bool anyPictureCopied = false;

            foreach (var sampleNumber in sampleNumbers)
            {
                string pattern = BaseMeasurement.MeasurementPicturesPatternForTemporaryFiles(sampleNumber, runsettings.MeasurementPictureExtension);
                var pictureFiles = Directory.GetFiles(runsettings.PicturePath, pattern);

                if (pictureFiles != null && pictureFiles.Length > 0)
                {
                    foreach (var pictureFile in pictureFiles)
                    {
                        var filename = Path.GetFileNameWithoutExtension(pictureFile);

                        if (filename != null)
                        {
                            var measurementNr = BaseMeasurement.MeasurementNrFromTempFileName(filename);

                            if (measurementNr > 0)
                            {

                                var newFileName = runsettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(sampleNumber, measurementNr);

                                // An empty target name leaves the temporary file in place and does
                                // not count as copied.
                                if (!string.IsNullOrEmpty(newFileName))
                                {
                                    File.Copy(pictureFile, newFileName, true);
                                    File.Delete(pictureFile);
                                    anyPictureCopied = true;
                                }
                            }
                        }
                    }
                }
            }

            return anyPictureCopied;
        }

        public static void CloseSamples(SampleDefinition closeDefinition, RunSettings runsettings, ITester tester, bool allSamplesForDefinition)
        {

            if (closeDefinition == null)
            {
                return;
            }

            // The current sample and its sequence number are captured before anything is cleared,
            // so the final log line still reports them.
            int currentSampleNr = closeDefinition.GetCurrentSampleNr();
            int lastSequenceNr = closeDefinition.CurrentSequenceNrForSampleNr(currentSampleNr);

            //picture run during close..
            if (closeDefinition.PerformPictureRunWhenClosed)
            {
                bool picturesTaken = false;

                // Pictures taken before the test are only moved into place, for all samples or
                // only the current one, and only when picture settings exist with
                // PictureBeforeTest set.
                if (closeDefinition.PictureRunSettings != null && closeDefinition.PictureRunSettings.PictureBeforeTest)
                {
                    if (allSamplesForDefinition)
                    {
                        picturesTaken = CopyPicturesBeforeTestDuringClose(closeDefinition.GetSampleNumbers(), runsettings);
                    }
                    else
                    {
                        picturesTaken = CopyPicturesBeforeTestDuringClose(new List<int> { closeDefinition.GetCurrentSampleNr() }, runsettings);
                    }
                }

                // A picture run after the test happens when no picture settings exist or
                // PictureAfterTest is set. It always covers every sample number of the definition,
                // whatever allSamplesForDefinition says. picturesTaken becomes true even when no
                // camera was found.
                if (closeDefinition.PictureRunSettings == null || closeDefinition.PictureRunSettings.PictureAfterTest)
                {
                    TesterServices.WrapAroundMachineBusy(runsettings.Tester, () =>
                    {
                        // Without a configured camera position, the tester's default position for
                        // pictures after measurement is used and a message is logged.
                        if (runsettings.CameraPosition == StagePosition.Undefined)
                        {
                            runsettings.CameraPosition = runsettings.Tester.StagePositionForPicturesAfterMeasurement;
                            runsettings.LogAutomationMessage = "No camera settings defined. Picture run will be performed with default settings.";
                        }

                        var cam = runsettings.Tester.CameraFromStagePosition(runsettings.CameraPosition);
                        if (cam != null)
                        {
                            if (runsettings.CameraExposure != null)
                            {
                                runsettings.Tester.AppliedCameraParameters(cam, runsettings.CameraExposure, null, null);
                            }

                            foreach (int sampleNr in closeDefinition.GetSampleNumbers())
                            {
                                runsettings.BaseControl.PictureRun(sampleNr, runsettings.CameraPosition, runsettings.AutoFocus ? runsettings.CameraFocusArea : null, runsettings.SafeZHeight);
                            }
                        }

                    });

                    picturesTaken = true;
                }

                // The on-screen pictures are refreshed for the same set of samples the close
                // applies to.
                if (picturesTaken)
                {
                    if (allSamplesForDefinition)
                    {
                        foreach (int sampleNr in closeDefinition.GetSampleNumbers())
                        {
                            runsettings.BaseControl.UpdatePicturesOnScreen(sampleNr);
                        }
                    }
                    else
                    {
                        runsettings.BaseControl.UpdatePicturesOnScreen(closeDefinition.GetCurrentSampleNr());
                    }
                }
            }

            var gradingRunObj = closeDefinition.GradingRunForAutomation;

            // Showing the grading overview excludes automatic grading. The overview itself is only
            // shown when the definition is not offline.
            if (closeDefinition.ShowGradingOverViewWhenClosed)
            {
                if (!closeDefinition.Offline)
                {
                    runsettings.BaseControl.PerformGradingOverview();
                }
            }
            else
            {
                if (closeDefinition.PerformAutoGradingWhenClosed && gradingRunObj != null)
                {
                    // The stage moves to the grading position only when a tester is given and is
                    // elsewhere.
                    if (tester != null && tester.CurrentStagePosition != gradingRunObj.GradingRunStagePosition)
                    {
                        tester.ToStagePosition(gradingRunObj.GradingRunStagePosition);
                    }

                    gradingRunObj.CloseSampleWhenReady = false;
                    gradingRunObj.SafeZHeight = runsettings.SafeZHeight;

                    TesterServices.WrapAroundMachineBusy(runsettings.Tester, () =>
                    {
                        if (allSamplesForDefinition)
                        {
                            foreach (int sampleNr in closeDefinition.GetSampleNumbers())
                            {
                                runsettings.BaseControl.PerformGradingRun(sampleNr, gradingRunObj);
                            }
                        }
                        else
                        {
                            runsettings.BaseControl.PerformGradingRun(closeDefinition.GetCurrentSampleNr(), gradingRunObj);
                        }
                    });
                }
            }

            //als er sample nrs zijn :
            if (closeDefinition.CountSampleNumbers() > 0)
            {
                if (!closeDefinition.Offline)
                {
                    if (allSamplesForDefinition)
                    {
                        foreach (int sampleNr in closeDefinition.GetSampleNumbers())
                        {
                            runsettings.BaseControl.CloseCurrentSample(sampleNr);
                        }
                    }
                    else
                    {
                        runsettings.BaseControl.CloseCurrentSample(closeDefinition.GetCurrentSampleNr());
                    }
                }
            }

            // With a fixed sample size, closing with fewer measurements throws, for example
            // SampleSize 5 with sequence number 3. The throw comes after closing but before
            // clearing, so the definition's sample numbers stay recorded when it fires.
            if (closeDefinition.Method.FixedSampleSize && closeDefinition.SampleSize > 0)
            {
                //sampleSizeFixed maar niet genoeg metingen?
                if (closeDefinition.CurrentSequenceNrForSampleNr(closeDefinition.GetCurrentSampleNr()) < closeDefinition.SampleSize)
                {
                    throw new RunAutomationException($"Method '{closeDefinition.Method.Name}' uses a fixed sample size of {closeDefinition.SampleSize}. " +
                        $"Only {closeDefinition.CurrentSequenceNrForSampleNr(closeDefinition.GetCurrentSampleNr())} measurements are available while closing. " +
                        $"Make sure that sufficient tests have been programmed.",
                        AutomationApplicationErrors.TargetMaximumNumberOfUnitsCannotBeMet);
                }
            }
            
            //alle sample nrs clearen.
            if (allSamplesForDefinition)
            {
                // Clears every recorded sample number, or only the current one, matching the scope
                // used above.
                closeDefinition.ClearSampleNumbers();
            }
            else
            {
                closeDefinition.ClearCurrentSampleNr();
            }

            UtilsLogging2.LogChannel2Msg(string.Format(CultureInfo.InvariantCulture, "Closed sample {0} (sampleSize = {1}, lastSequenceNr = {2})", currentSampleNr, closeDefinition.SampleSize, lastSequenceNr));
        }

        /// <summary>
        /// Start a new sample
        /// </summary>
        /// <param name="sampleDefinition">The sample definition for the current sample.</param>
        /// <param name="runsettings">The runsettings.</param>
        public static void NewSample(SampleDefinition sampleDefinition, RunSettings runsettings, int? locationX, int? locationY)
        {
            // Without a form number, the new sample is created with no remote form data, no
            // prefilled values and no cache. With a form number, the prefilled values for that
            // form are passed together with the remote host's form name and key pairs.
            if (sampleDefinition == null)
            {
                return;
            }

            int? newSampleNr;
            //form nr is optional, depending on method
            if (!sampleDefinition.FormNr.HasValue)
            {
                newSampleNr = runsettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr, null, sampleDefinition.SampleDefinitionInformation, null, null, null);
            }
            else
            {
                var prefilledFieldValues = GetPrefilledFormValues(sampleDefinition.FormNr.Value);
                var remoteHost = runsettings.RemoteHostParameters;
                newSampleNr = runsettings.BaseControl.NewCurrentSample(sampleDefinition.Method, sampleDefinition.FormNr, remoteHost?.FormName, sampleDefinition.SampleDefinitionInformation, remoteHost?.FormKeyValuePairs, prefilledFieldValues, runsettings.CacheForFieldItems);
            }
            // A null sample number means no sample was created and causes an exception. Otherwise
            // the number is recorded with its optional location and the method is notified.
            if (newSampleNr != null)
            {
                var sampleNr = newSampleNr.Value;
                sampleDefinition.AddSampleNr(sampleNr, locationX, locationY);
                sampleDefinition.Method?.NewSampleStarted();
            }
            else
            {
                throw new RunAutomationException("No sample created. Form was canceled or incorrect input!", AutomationApplicationErrors.ErrorInFormFieldAndValues);
            }
        }

        public static Task StopAutomation(Automation automation, string message, string functionName)
        {
            // Run settings and tester are read on the calling thread before the task starts; a
            // null automation leaves both null.
            var runsettings = automation?.GetActiveRunSettings();
            if (runsettings != null)
            {
                runsettings.LogAutomationMessage = message;
            }
            var tester = automation?.GetTester();

            bool motionstopped = false;

            return Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask(functionName);
                try
                {
                    // Only while an automation is running is it marked stopped, motion halted and
                    // an abort issued. motionstopped then selects the simpler cleanup path below.
                    if (tester != null && tester.RunningAutomation)
                    {
                        tester.RunningAutomation = false;
                        tester.StopMotion();
                        tester.Abort(false);
                        motionstopped = true;
                    }
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
                finally
                {
                    try
                    {
                        runsettings?.CleanupFiducialMonitorWindow();
                        runsettings?.CleanupImageProcessWindow();
                        if (runsettings != null)
                        {
                            runsettings.UserActionRequiredMessage = null;
                        }
                        if (tester != null)
                        {
                            // If nothing was stopped here and no abort is running, the stage is
                            // taken to the tool position with joystick handling and the start
                            // status is restored. Otherwise only the stage position state is set
                            // to the tool position.
                            if (!motionstopped && !tester.AbortInProgress)
                            {
                                // gaat alleen naar veilige positie als er geen aborted is, dan alleen state-vars opruimen
                                tester.WrapAroundJoyStick(() =>
                                {
                                    if (!tester.IsAtToolPosition)
                                    {
                                        automation?.ToolPosition(false);
                                    }

                                    RestoreStartStatus(tester, runsettings);
                                }, true, true, true);
                            }
                            else
                            {
                                TesterServices.SetStagePosition(tester, runsettings, StagePosition.ToolPosition);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.HandleException();
                    }
                    finally
                    {
                        // The nested finally blocks reset RunningAutomation and MachineBusy even
                        // if cleanup or remote reporting fails.
                        try
                        {
                            runsettings?.RemoteHost?.ReportProcessingStopped();
                        }
                        catch (Exception ex)
                        {
                            ex.HandleException();
                        }
                        finally
                        {
                            if (tester != null)
                            {
                                tester.RunningAutomation = false;
                                tester.MachineBusy = false;
                            }
                        }
                    }
                }
            });
        }



        #endregion public fields

        #region private fields

        /// <summary>
        /// Maps a form number to its field-to-value dictionary. It is shared across all callers and
        /// emptied at the start of every run.
        /// </summary>
        private static Dictionary<int, Dictionary<int, int>> _prefilledFormValuesPerForm = new Dictionary<int, Dictionary<int, int>>();

        #endregion privatefields

        #region public methods

        /// <summary>
        /// Adds or replaces the entry. The caller's dictionary object itself is stored, so later
        /// changes to it remain visible here.
        /// </summary>
        public static void SetPrefilledFormValues(int formNr, Dictionary<int, int> prefilledValues)
        {
            if (!_prefilledFormValuesPerForm.ContainsKey(formNr))
            {
                _prefilledFormValuesPerForm.Add(formNr, prefilledValues);
            }
            else
            {
                _prefilledFormValuesPerForm[formNr] = prefilledValues;
            }
        }

        /// <summary>
        /// A missing form gets a new empty dictionary that is stored before returning, so values a
        /// caller adds to it persist until the next reset.
        /// </summary>
        public static Dictionary<int, int> GetPrefilledFormValues(int formNr)
        {
            if (!_prefilledFormValuesPerForm.ContainsKey(formNr))
            {
                _prefilledFormValuesPerForm[formNr] = new Dictionary<int, int>();
            }

            return _prefilledFormValuesPerForm[formNr];
        }

        /// <summary>
        /// Called at the start of PerformRunAutomation.
        /// </summary>
        internal static void ResetPrefilledFormValues()
        {
            _prefilledFormValuesPerForm.Clear();
        }

        #endregion public methods
    }
}
