/*
 * Runs one test step of an automation: measuring a sample definition's method on the tester Repeat
 * times, then numbering, saving and photographing the results. Execute returns early when there is
 * no definition, when the method's OCAP condition already reports okay, or when SkipTestMode is
 * set. Otherwise it unspreads the tester, positions the tool through the parent and calls
 * ExecuteTest. ExecuteTest prepares once: it starts a sample if none exists, copies auto-hook
 * parameters, switches sensor for AOI methods, waits for the joystick in semi-automatic mode and
 * takes a before picture. It then loops, closing and reopening samples as they fill or meet their
 * OCAP condition. The static latest* fields are shared by every instance and follow the most
 * recent property change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    [Serializable]
    public class TestEntry : AutomationEntryWithSampleDefinition
    {
        /// <summary>
        /// Static, so one value is shared by all TestEntry instances; the PictureMode setter
        /// overwrites it whenever any instance's mode changes.
        /// </summary>
        private static ENPictureModes latestPictureMode = ENPictureModes.None;
        private static double latestCorrelationFactor = 1.0;

        [XmlIgnore]
        public override string TypeName { get { return Resources.Test; } }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// Excluded from XML serialization, so it is not saved with the entry.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, byte[]> ShapeModelDictionary { get; set; }

        private bool _semiAutomatic;
        public bool SemiAutomatic
        {
            get { return _semiAutomatic; }
            set { if (_semiAutomatic != value) { _semiAutomatic = value; OnPropertyChanged("SemiAutomatic"); } }
        }

        /// <summary>
        /// Defaults to 1. The loop runs iTest from 1 to Repeat, so 0 or a negative value runs no
        /// test, though the preparation steps before the loop still happen.
        /// </summary>
        private int _repeat = 1;
        public int Repeat
        {
            get { return _repeat; }
            set { if (_repeat != value) { _repeat = value; OnPropertyChanged("Repeat"); } }
        }

        private ENPictureModes _pictureMode;
        public ENPictureModes PictureMode
        {
            get { return _pictureMode; }
            // Besides notifying, a changed value is also stored in the shared latestPictureMode.
            set { if (value != _pictureMode) { _pictureMode = value; latestPictureMode = value; OnPropertyChanged("PictureMode");  } }
        }

        /// <summary>
        /// Defaults to 1.0 and is passed to every SPC fail check and every measurement save; a
        /// changed value is also stored in the shared latestCorrelationFactor.
        /// </summary>
        private double _correlationFactor = 1.0;
        public double CorrelationFactor
        {
            get { return _correlationFactor; }
            set { if (value != _correlationFactor) { _correlationFactor = value; latestCorrelationFactor = value; OnPropertyChanged("CorrelationFactor"); } }
        }

        /// <summary>
        /// Defaults to true and is passed as the export argument of each AutomationMeasurementSave
        /// call.
        /// </summary>
        private bool _export = true;
        public bool Export
        {
            get { return _export; }
            set { if (_export != value) { _export = value; OnPropertyChanged("Export"); } }
        }

        private string _designation;
        public string Designation
        {
            get { return _designation; }
            set { if (_designation != value) { _designation = value; OnPropertyChanged("Designation"); } }
        }

        public TestEntry()
        {
            CommandType = (int)ENAutomationCommandTypes.Test;
        }

        /// <summary>
        /// Sets SkipTestMode on the active run settings before running the base action. While that
        /// flag stays set, Execute returns before measuring. Nothing in this class resets it.
        /// </summary>
        public override void Action(IndexedAutomationEntry indexedentry)
        {
            GetActiveRunSettings().SkipTestMode = true;
            base.Action(indexedentry);
        }

        /// <summary>
        /// The guards run in order: no definition, OCAP condition already okay, then SkipTestMode.
        /// Any of them returns without unspreading or moving the tool.
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runSettings = GetActiveRunSettings();
            SampleDefinition currentSampleDefinition = this.GetSampleDefinition();
            if (currentSampleDefinition == null)
                return;

            if (currentSampleDefinition.Method.OCAPConditionOkay())
                return;

            if (runSettings.SkipTestMode)
                return;

            // Unspreads the tester and moves the tool through the parent, with false passed,
            // before the test itself.
            TesterServices.UnSpread(GetTester(), GetActiveRunSettings());
            this.Parent.ToolPosition(false);
            this.ExecuteTest(currentSampleDefinition);
        }

        public override string ToString()
        {
            return "Test entry, " + this.Parameters();
        }

        /// <summary>
        /// Uses the same name lookup as ToString elsewhere: an unknown or missing definition number
        /// leaves the name empty or null, and string.Format prints both as nothing.
        /// </summary>
        internal string Parameters()
        {
            string definitionName = string.Empty;
            Dictionary<int, string> choices = this.GetChoices();

            if (this.DefinitionNr.HasValue && choices != null)
            {
                choices.TryGetValue(this.DefinitionNr.Value, out definitionName);
            }

            return string.Format("Sample definition: {0}, Semi automatic: {1}, Repeat: {2}, Picture mode: {3}, Correlation factor {4}",
                definitionName, this.SemiAutomatic, this.Repeat, this.PictureMode, this.CorrelationFactor);
        }

        /// <summary>
        /// Does nothing unless SkipTestMode is clear and both the method and the tester's
        /// measurement unit exist. All preparation and the repeat loop happen inside that check.
        /// </summary>
        private void ExecuteTest(SampleDefinition currentSampleDefinition)
        {
            Utils45.LogFunctionCall(this);
            RunSettings runSettings = GetActiveRunSettings();
            RunStorage runStorage = GetRunStorage();
            ITester tester = GetTester();
            if (!runSettings.SkipTestMode)
            {
                IMethod method = currentSampleDefinition.Method;
                IMeasurementUnit measurementUnit = tester.MeasurementUnit;
                if (method != null && measurementUnit != null)
                {
                    //Sample needed?
                    if(currentSampleDefinition.CountSampleNumbers() == 0)
                    {
                        // A definition without any sample numbers gets a new sample at its stored
                        // location before the first test, so the numbering below has a current
                        // sample.
                        var localAutomation = GetAutomation();
                        if (localAutomation != null)
                            localAutomation.WrapAroundWaitingOnOperatorConfirmation(() => { Tuple<int?, int?> lst = currentSampleDefinition.GetLocation(); AutomationServices.NewSample(currentSampleDefinition, runSettings, lst?.Item1, lst?.Item2); });
                    }

                    // See GUIDE-5384
                    if (method is IMethodPull pullWithAutoHookParameters)
                    {
                        // The pull method's auto-hook parameters are copied into the run's active
                        // parameters, and only when both objects exist.
                        var selectedAutoHookParameters = pullWithAutoHookParameters.AutoHookParameters;
                        var activeAutoHookParameters = runSettings.ActiveAutohookParameters;
                        if (selectedAutoHookParameters != null && activeAutoHookParameters != null)
                        {
                            AutoHookParameters.Copy(selectedAutoHookParameters, activeAutoHookParameters);
                        }
                    }

                    // Declared outside the repeat loop, so a multi-object AOI method copies its
                    // result image once for the whole ExecuteTest call, not once per pass.
                    bool performedCopyResultImage = false;
                    // An AOI method that needs another sensor than the active one switches to it
                    // below and returns to the start position.
                    int? sensorByVolume = null;
                    if (method is IMethodAOI methodAOI)
                    {
                        // The AOI method receives the run's cancellation token and evaluator
                        // before any sensor change or measurement.
                        methodAOI.SetCancelationTokenAndEvaluator(runSettings.CancellationToken, runSettings.Evaluator);
                        sensorByVolume = TesterServices.GetSensorPosition(tester, method, runSettings, currentSampleDefinition.ForceRange, true);
                        // No switch happens when no sensor is found or the required sensor is
                        // already active.
                        if (sensorByVolume != null && sensorByVolume != measurementUnit.PositionIndexActiveSensor)
                        {
                            var startPosition = tester.GetPosition();
                            TesterServices.PerformSensorSelection(tester, runSettings, sensorByVolume.Value);
                            TesterServices.GotoAbsPosition(tester, startPosition, runSettings.MaxSpeed);
                        }
                    }

                    // Only an AOI method with MultipleObjects set takes the multi-measurement
                    // path. If it does not implement IMethodMultiMeasurement, the "as" cast gives
                    // null and the single-measurement path is used.
                    IMethodMultiMeasurement multiMeasurementMethod = method is IMethodAOI methodAOIj &&
                            methodAOIj.MultipleObjects ? method as IMethodMultiMeasurement : null;
                    if (SemiAutomatic)
                    {
                        // The joystick wait happens once before the loop, not per pass. Any
                        // failure is logged and rethrown as a resolvable error, and the finally
                        // clears the user-action message in both cases.
                        try
                        {
                            TesterServices.WaitOnJoystickTestButton(tester, runSettings, Resources.Semi_automatic_test, true, runSettings.CancellationToken);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                            const string message = "Error while waiting for joystick button";
                            throw new ResolvableRunAutomationException(message, AutomationApplicationErrors.ErrorWhileWaitingForJoystickButton, ex);
                        }
                        finally
                        {
                            SetUserActionRequiredMessage("");
                        }
                    }

                    // Captured once. It is used for the before picture and for after pictures,
                    // unless it is replaced from a measurement further down; a replacement then
                    // carries into later passes.
                    Position position = tester.GetPosition();
                    string pictureName = null;
                    if (tester.CurrentlyActiveSensorAssembly != null && !runSettings.SkipTestMode &&
                        (this.PictureMode == ENPictureModes.BeforeTest || this.PictureMode == ENPictureModes.BeforeAndAfter))
                    {
                        // The before-test picture is taken once, ahead of the loop, under a temp
                        // name and renamed after the first saved measurement; later passes have no
                        // before-test picture to rename.
                        pictureName = Path.Combine(runSettings.PicturePath, "temp" + runSettings.MeasurementPictureExtension);
                        runSettings.LogAutomationMessage = string.Format("Make picture before measurement. Picture saved as: {0}", Path.GetFileName(pictureName));
                        TakePictureDuringAutomationService.TakePicture(tester, pictureName, runSettings, position);
                    }

                    GetAutomationData(out int run, out string lot);
                    for (int iTest = 1; iTest <= this.Repeat; iTest++)
                    {
                        // Collects garbage at the start of every pass.
                        Utils.CollectGarbage();

                        // GUIDE-684: check that we are in a safe position in Z before performing an automatic or manual test
                        if (tester.VerifySafeToStartTest(out string reasonForNotOkay))
                        {
                            // SkipTestMode is read again on each pass; while it is set, the pass
                            // only logs "Skip test" and the loop moves on.
                            if (!runSettings.SkipTestMode)
                            {
                                this.SetLogAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Perform test {0}/{1} ", iTest, this.Repeat) + method.ToString().Replace(Environment.NewLine, "; "));
                                IMeasurement measurement = null;
                                List<IMeasurement> measurements = null;
                                bool testDidPass = false;
                                // testDidPass stays false only when execution throws. It tells the
                                // finally block whether to record an out-of-range placeholder
                                // measurement.
                                try
                                {
                                    if (multiMeasurementMethod != null)
                                    {
                                        measurements = multiMeasurementMethod.Exec(tester, tester.MeasurementUnit);
                                        // Methods with custom measurement parameters have each
                                        // returned AOI measurement evaluated with the run's
                                        // evaluator, and only when an evaluator exists.
                                        if(multiMeasurementMethod is IMethodWithCustomMeasurementParameters methodWithCustomMeasurementParameters)
                                        {
                                            var localEv = runSettings.Evaluator;
                                            if(localEv != null)
                                            {
                                                foreach(var next in measurements)
                                                {
                                                    if(next is IMeasurementAOI measurementAOI)
                                                        measurementAOI.Evaluate(localEv);
                                                }
                                            }
                                        }                                        
                                    }
                                    else
                                    {
                                        measurement = tester.ExecMethod(method, runSettings.Evaluator);
                                    }
                                    testDidPass = true;

                                    // Bins are counted on the stripmap for the current cell only
                                    // after execution succeeded.
                                    runSettings.StripmapToAutomation?.CountBins(this.Parent.GetCurrentCellAndMatrixPostfix());
                                }
                                catch (OperationCanceledException ex)
                                {
                                    // Operator cancellation becomes a RunAutomationException with
                                    // OperatorCancelRequested. testDidPass stays false, so the
                                    // finally still records a placeholder for a single-measurement
                                    // method.
                                    throw new RunAutomationException("Cancellation requested while executing a test", AutomationApplicationErrors.OperatorCancelRequested, ex);
                                }
                                catch (WELRORAApplicationException ex)
                                {
                                    // Errors marked not resolvable set testDidPass so no
                                    // placeholder is recorded, then are rethrown unchanged. Other
                                    // application errors are wrapped as resolvable with the
                                    // Unknown code.
                                    if (ex.NotResolvableInAutomation)
                                    {
                                        testDidPass = true;
                                        throw;
                                    }
                                    throw new ResolvableRunAutomationException("Error while executing a test", AutomationApplicationErrors.Unknown, ex);
                                }
                                finally
                                {
                                    // GUIDE-712: Count measurements that failed in out-of-range exception, such that when the test fails,
                                    // the latest sample and sequence numbers continue correctly.
                                    //GUIDE-4921: For multiple AOI measurements, don't count, as in this case SampleNr and SeqNrForSampleNr are only
                                    // assigned to measurements in the actual list, so messing up would occur
                                    if (!testDidPass && multiMeasurementMethod == null)
                                    {
                                        if (currentSampleDefinition.CountSampleNumbers() > 0)
                                        {
                                            currentSampleDefinition.IncrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());
                                        }

                                        // The placeholder is an empty measurement with no axes,
                                        // stamped now. It takes the current sample and sequence
                                        // numbers, after the increment above when samples exist,
                                        // and is saved like a real result.
                                        IMeasurement measurementOutOfRange = method.GetEmptyMethodMeasurement(tester, method,
                                            new List<LinearAxis>(), DateTimeOffset.Now);

                                        measurementOutOfRange.User = runSettings.CurrentUser;
                                        measurementOutOfRange.SampleNr = currentSampleDefinition.GetCurrentSampleNr();
                                        measurementOutOfRange.SequenceNr = currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr());
                                        measurementOutOfRange.Remark = runSettings.Remark;
                                        measurementOutOfRange.StartPosition = tester.GetPosition(bClampPosition: true);

                                        runSettings.BaseControl.AutomationMeasurementSave(measurementOutOfRange, this.CorrelationFactor,
                                            run, runStorage.RunNr, this.Export, MatrixEntry.CreateFilterPostFix(this.Parent.GetCurrentCellAndMatrixPostfix()));
                                    }
                                }

                                // A method that returned no result leaves nothing to number or
                                // save, so the pass ends here without the abort and cancel checks
                                // below.
                                if (measurement == null && measurements == null)
                                    continue;

                                int count = 1;
                                if (measurements != null)
                                    count = measurements.Count;
                                // With a fixed sample size, the sample is closed and a new one
                                // opened when this pass's results would overflow it. Example:
                                // SampleSize 5, current sequence 4, one result gives 5, which
                                // fits; three results give 7 > 5, so the sample is closed first.
                                if (currentSampleDefinition.FixedSampleSize && currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()) + count > currentSampleDefinition.SampleSize)
                                {
                                    AutomationServices.CloseSamples(currentSampleDefinition, runSettings, tester, currentSampleDefinition.HasLocation());
                                    // Cancellation requested while closing ends the repeat loop
                                    // before a new sample is opened.
                                    if (runSettings.CancelAutomation()) break;

                                    var localAutomation = GetAutomation();
                                    if (localAutomation != null)
                                        localAutomation.WrapAroundWaitingOnOperatorConfirmation(() => { Tuple<int?, int?> lst = currentSampleDefinition.GetLocation(); AutomationServices.NewSample(currentSampleDefinition, runSettings, lst?.Item1, lst?.Item2); });
                                }

                                ISensorAssembly sensorAssembly = tester.CurrentlyActiveSensorAssembly;
                                SPCWarnings spcWarnings = method.SPCWarnings;
                                bool measurementFailed = false;
                                if (measurements != null)
                                {
                                    //Check abort request, if the measurement should not be closed
                                    if (runSettings.CancelAutomation()) break;


                                    // Before-test pictures are not handled for multiple results;
                                    // the mode is only logged.
                                    if (this.PictureMode == ENPictureModes.BeforeTest || this.PictureMode == ENPictureModes.BeforeAndAfter)
                                    {
                                        this.SetLogAutomationMessage("Picture mode not supported for the method with the name [" + method.Name + "] that has multiple measurements as a result.");
                                    }

                                    if (measurements.Count > 0)
                                    {
                                        // Each result first increments the sample's last sequence
                                        // number and then takes it. Starting from 0, three results
                                        // get sequence numbers 1, 2 and 3.
                                        foreach (var nextMeasurement in measurements)
                                        {
                                            if (runSettings.CancelAutomation()) break;
                                            currentSampleDefinition.IncrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());

                                            nextMeasurement.User = runSettings.CurrentUser;
                                            nextMeasurement.SampleNr = currentSampleDefinition.GetCurrentSampleNr();
                                            nextMeasurement.SequenceNr = currentSampleDefinition.CurrentSequenceNrForSampleNr(nextMeasurement.SampleNr);
                                            nextMeasurement.SensorAssembly = sensorAssembly;
                                            nextMeasurement.Remark = runSettings.Remark;
                                            nextMeasurement.AutomationDesignation = this.Designation;

                                            if (multiMeasurementMethod != null)
                                            {
                                                if (multiMeasurementMethod is IMethodAOI methodAOI1 && methodAOI1.MultipleObjects && performedCopyResultImage == false)
                                                {
                                                    methodAOI1.CopyResultImage(runSettings.PicturePath, nextMeasurement.SampleNr, nextMeasurement.SequenceNr);
                                                    performedCopyResultImage = true;
                                                }
                                            }
                                            // Each result that fails the SPC check adds one to the
                                            // run's failed-measurement total.
                                            if (spcWarnings != null)
                                            {
                                                if (spcWarnings.CheckIfValuesAreFail(nextMeasurement.TestResults, this.CorrelationFactor))
                                                    runStorage.TotalNrFailedMeasLastRun++;
                                            }
                                        }
                                    }
                                }
                                else if (testDidPass && measurement != null)
                                {
                                    // The sequence number is incremented before the save. If the
                                    // save reports NotSaved, the increment is undone further down.
                                    currentSampleDefinition.IncrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());

                                    //Check abort request, if the measurement should not be closed
                                    if (runSettings.CancelAutomation()) break;

                                    measurement.User = runSettings.CurrentUser;
                                    measurement.SampleNr = currentSampleDefinition.GetCurrentSampleNr();
                                    measurement.SequenceNr = currentSampleDefinition.CurrentSequenceNrForSampleNr(measurement.SampleNr);
                                    measurement.SensorAssembly = sensorAssembly;
                                    measurement.Remark = runSettings.Remark;
                                    measurement.AutomationDesignation = this.Designation;

                                    // Single-object AOI methods copy their result image for this
                                    // measurement.
                                    if (method is IMethodAOI singleMethodAOI)
                                    {
                                        singleMethodAOI.CopyResultImage(runSettings.PicturePath, measurement.SampleNr, measurement.SequenceNr);
                                    }

                                    if (spcWarnings != null)
                                    {
                                        // Kept for the WhenFailed picture mode below.
                                        measurementFailed = spcWarnings.CheckIfValuesAreFail(measurement.TestResults, this.CorrelationFactor);
                                        if (measurementFailed)
                                            runStorage.TotalNrFailedMeasLastRun++;
                                    }

                                    //Assign resultcode when available
                                    if (currentSampleDefinition.DefaultResultCodeNr.HasValue)
                                        measurement.ResultcodeIndex = currentSampleDefinition.DefaultResultCodeNr.Value;

                                    //Check abort request, if the measurement should not be closed
                                    if (runSettings.CancelAutomation()) break;
                                }

                                // A multi-result batch is saved in one call and its full count is
                                // added to the total. Multi-object batches then have their samples
                                // closed after every pass.
                                if (measurements != null && measurements.Count > 0)
                                {
                                    runSettings.BaseControl.AutomationMeasurementSave(measurements, this.CorrelationFactor,
                                        run, runStorage.RunNr, this.Export, MatrixEntry.CreateFilterPostFix(this.Parent.GetCurrentCellAndMatrixPostfix()));

                                    runStorage.TotalNrMeasurements += measurements.Count;

                                    if (multiMeasurementMethod != null && multiMeasurementMethod.MultipleObjects)
                                    {
                                        AutomationServices.CloseSamples(currentSampleDefinition, runSettings, tester, currentSampleDefinition.HasLocation());
                                    }
                                }
                                else
                                {
                                    if (measurement != null)
                                    {
                                        // Item2 of the result is the saved state, which decides
                                        // between picture handling and undoing the sequence
                                        // number.
                                        var resultSave = runSettings.BaseControl.AutomationMeasurementSave(measurement, this.CorrelationFactor,
                                            run, runStorage.RunNr, this.Export, MatrixEntry.CreateFilterPostFix(this.Parent.GetCurrentCellAndMatrixPostfix()));

                                        if (resultSave.Item2 == ENMeasurementSavedStates.IsSavedOrOutOfRange)
                                        {
                                            // The temp before-picture is renamed to the first
                                            // saved measurement's file name and pictureName is
                                            // then cleared, so later passes skip this block. Copy
                                            // then delete is used, and File.Copy without overwrite
                                            // throws if that file already exists.
                                            if (this.PictureMode == ENPictureModes.BeforeTest || this.PictureMode == ENPictureModes.BeforeAndAfter)
                                            {
                                                if (!string.IsNullOrEmpty(pictureName))
                                                {
                                                    string measurementPictureName = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(
                                                        currentSampleDefinition.GetCurrentSampleNr(), currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()));

                                                    if (!string.IsNullOrEmpty(measurementPictureName))
                                                    {
                                                        File.Copy(pictureName, measurementPictureName);
                                                        File.Delete(pictureName);
                                                        pictureName = null;
                                                        this.SetLogAutomationMessage(string.Format("Rename picture before measurement. Picture name:{0}.", Path.GetFileName(measurementPictureName)));
                                                    }
                                                }
                                            }

                                            // && binds tighter than ||, so WhenFailed takes a
                                            // picture only for a failed measurement, while
                                            // AfterTest and BeforeAndAfter always do.
                                            if (this.PictureMode == ENPictureModes.AfterTest || this.PictureMode == ENPictureModes.BeforeAndAfter
                                                || this.PictureMode == ENPictureModes.WhenFailed && measurementFailed)
                                            {
                                                string afterPictureName = runSettings.BaseControl.GetMeasurementFileNameWithAdditionalInfo(
                                                    currentSampleDefinition.GetCurrentSampleNr(), currentSampleDefinition.CurrentSequenceNrForSampleNr(currentSampleDefinition.GetCurrentSampleNr()));
                                                if (!string.IsNullOrEmpty(afterPictureName))
                                                {
                                                    runSettings.LogAutomationMessage = string.Format("Make picture after measurement. Measurement failed: {1}, Picture name:{0}.", Path.GetFileName(afterPictureName), measurementFailed);

                                                    // When the touchdown provider does not measure clamp
                                                    // distance, the picture position is taken from the
                                                    // method and this measurement.
                                                    if (!tester.MeasurementUnit.TouchdownProviderMeasuresClampDistance)
                                                        position = method.GetPositionForMakingPicture(measurement, tester.HeadMovesWithXAxis);

                                                    TakePictureDuringAutomationService.TakePicture(tester, afterPictureName, runSettings, position);
                                                    this.PauseIfRequested();
                                                }
                                            }

                                            // Only measurements reported as saved or out of range
                                            // add to the total count.
                                            runStorage.TotalNrMeasurements++;

                                            // A method whose OCAP condition is now met closes the
                                            // samples right after this measurement, and a
                                            // cancellation raised there ends the loop.
                                            if (method.OCAPConditionOkay())
                                            {
                                                AutomationServices.CloseSamples(currentSampleDefinition, runSettings, tester, currentSampleDefinition.HasLocation());
                                                if (runSettings.CancelAutomation()) break;
                                            }
                                        }
                                        else if (resultSave.Item2 == ENMeasurementSavedStates.NotSaved)
                                        {
                                            //When the test was not saved or stored in the database, decrement last sequence nr to have a correct sequence of measurements
                                            if (currentSampleDefinition.CountSampleNumbers() > 0)
                                            {
                                                // Undoes the earlier increment. Example: the last
                                                // sequence went from 3 to 4 for this measurement;
                                                // the save fails, it goes back to 3, and the next
                                                // measurement is numbered 4 again.
                                                currentSampleDefinition.DecrementLastSequenceNumberForSampleNr(currentSampleDefinition.GetCurrentSampleNr());
                                            }
                                        }
                                    }

                                    // A tester abort throws before auto-replace runs.
                                    if (tester.AbortInProgress)
                                    {
                                        const string message = "Test aborted";
                                        throw new ResolvableRunAutomationException(message, AutomationApplicationErrors.TestAborted);
                                    }

                                    // Methods supporting auto-replace run it after each
                                    // single-measurement pass.
                                    if (method is IMethodWithAutoReplace methodWithAutoReplace)
                                    {
                                        methodWithAutoReplace.PerformAutoReplace(tester);
                                    }
                                }

                                // Both paths check for a tester abort after every pass and throw a
                                // resolvable TestAborted error.
                                if (tester.AbortInProgress)
                                {
                                    const string message = "Test aborted";
                                    throw new ResolvableRunAutomationException(message, AutomationApplicationErrors.TestAborted);
                                }

                                // A cancellation request ends the repeat loop. Otherwise the
                                // continue skips the "Skip test" log below.
                                if (runSettings.CancelAutomation()) break;

                                continue;
                            }

                            this.SetLogAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Skip test {0}/{1} ", iTest, this.Repeat) + method.ToString());
                        }
                        else
                        {
                            // A tester that is not in a safe position to start throws with its own
                            // reason as a resolvable TestAborted error, so no later pass runs.
                            throw new ResolvableRunAutomationException(reasonForNotOkay, AutomationApplicationErrors.TestAborted);
                        }
                    }

                    //Check to cancel the automation, maybe the current loop has calculated the right automation
                    runSettings.CancelAutomation();
                }
            }
        }
    }
}
