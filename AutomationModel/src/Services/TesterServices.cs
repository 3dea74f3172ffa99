/*
 * Static helpers that drive a tester during an automation run: camera exposure, stage moves,
 * sensor lookup and selection, spreading the measurement unit between two sensors, and per-tester
 * settings. Moves mostly follow one path. GotoPosition turns a camera-referenced position into a
 * tool position through a tool-to-camera offset, brings Z to a safe height, spreads or unspreads,
 * optionally homes the p-axis, and then issues the move. Two static fields hold the table-mapping
 * flag and the concentricity vectors, and every tester and every call shares them, so remembering
 * must happen before the reset that restores them. Most failures go to Utils.HandleException and
 * are then rethrown as automation exceptions.
 */
using AutomationModel.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace AutomationModel.Services
{
    /// <summary>
    /// Holds no instance state. All members are static, and the only shared data is the pair of
    /// remembered-settings fields further down.
    /// </summary>
    public class TesterServices
    {
        #region MachineControl & PreRecipe

        /// <summary>
        /// Returns true only when it actually pushes the exposure to the camera. The two byte
        /// arrays are compared element by element, so old {1,2} with new {1,2} returns false and
        /// writes nothing. A null or empty readback always counts as different, so the camera gets
        /// written.
        /// </summary>
        internal static bool AppliedCameraExposure(WELRORA.SigmaInterfaces.ICameraApi camera, byte[] exposure, string message)
        {
            if (camera == null || exposure == null)
            {
                return false;
            }

            var oldExposure = camera.GetExposureParameters();
            // Writing only on a real change avoids re-sending identical parameters on every call.
            // It also keeps the trace message limited to actual changes.
            if (oldExposure == null || oldExposure.Length == 0 || !oldExposure.SequenceEqual(exposure))
            {
                Trace.WriteLine(message);
                camera.ApplyExposureParameters(exposure);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The tool position goes straight through SetStagePosition. Every other stage position
        /// goes through ToStagePosition from the current position, using the run's safe Z height,
        /// or 0 when no run settings are given.
        /// </summary>
        internal static void SetStagePosition(ITester tester, RunSettings runsettings, StagePosition stagepos)
        {
            if (tester == null)
            {
                return;
            }
            if (stagepos == StagePosition.ToolPosition)
            {
                tester.SetStagePosition(stagepos);
                return;
            }

            double safeZHeight = runsettings == null ? 0 : runsettings.SafeZHeight;
            tester.ToStagePosition(tester.GetPosition(), stagepos, safeZHeight);
        }
        #endregion

        #region spread/unspread & sensor selection
        /// <summary>
        /// Returns null when the method does not need a bond tester or the unit has no sensor list,
        /// which means the caller need not change sensors. Otherwise it returns a position index,
        /// or it throws when no position could be obtained.
        /// </summary>
        internal static int? GetSensorPosition(ITester tester, IMethod methodSetting, RunSettings runSettings, double? forceRange, bool showselection = true)
        {
            //If the sensor on the tester is valid for the given method
            var mu = tester.MeasurementUnit;
            // The pattern match only filters the method type. The bondTester variable itself is
            // not used afterwards.
            if (methodSetting is IMethodRequiringBondTester bondTester && mu != null && mu.SensorAssemblies != null)
            {
                var sensorAssembly = tester.CurrentlyActiveSensorAssembly;
                if (sensorAssembly != null && methodSetting.IsSensorAssemblySuitable(sensorAssembly))
                {
                    //the sensor on the tester either has the correct force or force is not provided as a limitation
                    if (!forceRange.HasValue || forceRange == sensorAssembly.GetForceRange())
                    {
                        return mu.PositionIndexActiveSensor;
                    }
                }
                // The selection query runs on the UI dispatcher because it can open a selection
                // dialog. If it throws, pos stays -1 and no sensor counts as chosen.
                int pos = -1;
                ((DispatcherObject)runSettings.BaseControl.GetBaseControl()).Invoke(() =>
                {
                    try { pos = tester.GetSensorPositionFromMethod(null, methodSetting, forceRange, false, showselection); }
                    catch (Exception ex) { Utils.HandleException(ex, false); }
                });
                if (pos != -1)
                {
                    return pos;
                }
                // Only reached when the query returned -1 or threw. The exception message prints
                // the force with two decimals.
                throw new ResolvableRunAutomationException(String.Format(CultureInfo.InstalledUICulture, "No valid sensor for method {0} and force range {1:F2} [N] selected", methodSetting.Name, forceRange), AutomationApplicationErrors.NoValidSensorForThisMethod);
            }
            return null;
        }

        /// <summary>
        /// posNr is zero-based, and messages show it one-based: posNr 0 appears as "position 1". On
        /// success, the chosen sensor's name and serial number are written to the run log through
        /// LogAutomationMessage.
        /// </summary>
        internal static void PerformSensorSelection(ITester tester, RunSettings runSettings, int posNr)
        {
            try
            {
                //select the new sensor
                try { tester.SelectSensorByPosition(posNr, true, runSettings.SafeZHeight); }
                catch (IndexOutOfRangeException ione)
                {
                    Utils.HandleException(ione, false);
                    // This exception is thrown inside the outer try, so the outer catch also
                    // catches it. It ends up as the inner exception of the "Error while selecting
                    // sensor" exception, and HandleException runs once for each level.
                    throw new RunAutomationException($"No sensor found on position {posNr + 1}", AutomationApplicationErrors.NoSensorAtThisPosition, ione);

                }
                //print the result into the console
                var sensorAssembly = tester.CurrentlyActiveSensorAssembly;
                if (sensorAssembly != null)
                {
                    var si = sensorAssembly.Sensor;
                    if (si != null)
                    {
                        runSettings.LogAutomationMessage = $"Sensor changed to position {(posNr) + 1}. Sensor {sensorAssembly.Name} with serial number {si.SerialNumber} is selected.";
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                throw new RunAutomationException("Error while selecting sensor", AutomationApplicationErrors.ErrorWhileSelectingSensor, ex);
            }
        }

        /// <summary>
        /// Resolves which sensor serial number to use in three stages. The active sensor is used if
        /// its serial, type and force range all match. Next comes any valid sensor on the unit with
        /// the requested serial. Last is the single valid sensor that shares type and exact force
        /// range. It returns null when nothing matches or when more than one sensor fits.
        /// </summary>
        static string GetSensorSerialNumber(ITester tester, string sensorSerialNumber, Type sensorType, double forceRange)
        {
            var activeSa = tester.CurrentlyActiveSensorAssembly;
            if (activeSa != null && activeSa.IsValid())
            {
                var si = activeSa.Sensor;
                // The first stage requires a non-empty requested serial and a non-null type.
                // Without them it goes straight to searching the unit's sensor list.
                if (si != null && !String.IsNullOrEmpty(sensorSerialNumber) && sensorType != null &&
                                  si.SerialNumber == sensorSerialNumber && activeSa.GetSensorType() == sensorType &&
                                  forceRange == activeSa.GetForceRange())
                {
                    return sensorSerialNumber;
                }
            }

            var mu = tester.MeasurementUnit;
            if (mu != null)
            {
                var sensors = mu.SensorAssemblies;
                if (sensors != null)
                {
                    //look for the same serial nr as in recipe
                    foreach (var s in sensors)
                    {
                        // This stage checks the serial alone, ignoring type and force range, so a
                        // recipe serial found on any valid position is accepted as is.
                        if (s != null && s.IsValid() && s.Sensor.SerialNumber == sensorSerialNumber)
                        {
                            return sensorSerialNumber;
                        }
                    }

                    //make a sensorList with same (compatible) force and same sensortype
                    List<string> sensorList = new List<string>();
                    foreach (var s in sensors)
                    {
                        if (s != null && s.IsValid() && s.GetSensorType() == sensorType)
                        {
                            var sensor = s.Sensor;
                            if (forceRange == s.GetForceRange())
                            {
                                sensorList.Add(sensor.SerialNumber);
                            }
                        }
                    }
                    
                    //return if only one compatible sensor on positions
                    if (sensorList.Count == 0)
                    {
                        return null;
                    }
                    // An ambiguous match is treated like no match. For example, two valid sensors
                    // of the requested type, both with force range 50, give null, and the caller
                    // then has to ask the operator.
                    if (sensorList.Count > 1)
                    {
                        //several available
                        return null;
                    }
                    return sensorList[0];
                }
            }
            return null;
        }

        
        /// <summary>
        /// When no serial can be resolved automatically, the operator picks one in a modal dialog.
        /// The offset is then requested for whichever serial was found or picked, and it is wrapped
        /// in a BaseXYZPVector.
        /// </summary>
        internal static BaseXYZPVector GetToolToCameraOffset(ITester tester, string sensorSerialNumber, Type sensorType, double forceRange, StagePosition fiducialCameraPosition, Position positionOfFiducialInCamera, bool positionIsAtToolPosition, out string foundsensorSerialNumber)
        {
            foundsensorSerialNumber = GetSensorSerialNumber(tester, sensorSerialNumber, sensorType, forceRange);
            if (String.IsNullOrEmpty(foundsensorSerialNumber))
            {
                //if the serial nr and/or type is not (or incorrectly) configured in the recipe an incorrect sensor is used for the calibration procedure. 
                //thus we should select a sensor here

                string selectedserialnr = null;
                // The dialog is created and shown through WpfControlExtensions.Invoke. Only a
                // dialog result of true takes the selection, so closing or cancelling leaves
                // selectedserialnr null.
                WpfControlExtensions.Invoke(() =>
                {
                    var viewmodel = new AutomationModel.ViewModels.ViewModelSensorSerialNrSelection(tester);
                    var viewdialog = new AutomationModel.Views.ViewWindowSensorSerialNrSelection() { DataContext = viewmodel };
                    var showresult = viewdialog.ShowDialog();
                    if (showresult == true)
                    {
                        selectedserialnr = viewmodel.SelectedSensorSerialNr;
                    }
                });
                foundsensorSerialNumber = selectedserialnr;
                if (String.IsNullOrEmpty(foundsensorSerialNumber))
                {
                    //cannot determine the correct sensor --> throw exception while running automation.
                    var formatter = new FormatterForceToUserPreference();
                    // The force range is formatted with the user's force-unit formatter and
                    // invariant culture. The unit label comes from UnitForcePreset.Unit.
                    throw new RunAutomationException($"No sensor found on current tester with serial nr '{sensorSerialNumber}', type '{sensorType.Name}' and force range {formatter.Convert(forceRange, typeof(string), null, CultureInfo.InvariantCulture)} {UnitForcePreset.Unit}", AutomationApplicationErrors.NoValidSensor);
                }
            }
            //we're sure we have a valid sensor now
            return new BaseXYZPVector(tester.GetSensorSpecificOffsetFromToolToCameraAccurate( foundsensorSerialNumber, fiducialCameraPosition,positionOfFiducialInCamera, positionIsAtToolPosition));
        }

        /// <summary>
        /// Shows the operator prompt and blocks until the joystick Test button is pressed or the
        /// token is cancelled. joyMode only picks which instruction text is appended after addInfo.
        /// </summary>
        internal static void WaitOnJoystickTestButton(ITester tester, RunSettings runsettings, string addInfo, bool joyMode, CancellationToken cancellationToken, SerializableFontSettings fontSettings = null)
        {
            try
            {
                if (joyMode) runsettings.UserActionRequiredMessage = addInfo + " \n" + Resources.Use_joysticks_to_change_the_current_position_Press_Test_etc;
                else runsettings.UserActionRequiredMessage = addInfo + " \n" + Resources.Press_Test_button_on_joysticks_to_to_continue;
                Utils.OperatorLogReceive(runsettings.UserActionRequiredMessage);
                // When no font settings are passed, a fresh SerializableFontSettings is used. A
                // font from an earlier prompt therefore does not carry over.
                runsettings.UserActionRequiredFontSettings = fontSettings ?? new SerializableFontSettings();

                // Any failure here, including one caused by the cancellation token, reaches the
                // catch below and is rethrown as a resolvable automation exception.
                tester.WaitJoystickButtonPressed(JoystickButtons.JoystickTest, 2e6, cancellationToken);
            }
            catch (Exception ex)
            {
                throw new ResolvableRunAutomationException("Error while waiting on joystick button", AutomationApplicationErrors.ErrorWhileWaitingForJoystickButton, ex);
            }
            finally
            {
                // The prompt text is cleared on success, on failure and on cancellation alike.
                // Without this, the message would stay visible after the wait ends.
                runsettings.UserActionRequiredMessage = "";
            }
        }

        /// <summary>
        /// Acts only when the unit is currently spread (InBetween2Sensors). Calling it on an
        /// unspread unit changes nothing.
        /// </summary>
        internal static void UnSpread(ITester tester, RunSettings runsettings)
        {
            var mu = tester?.MeasurementUnit;
            if (tester == null || runsettings == null || mu == null)
            {
                return;
            }

            if (mu.InBetween2Sensors)
            {
                //first make sure the tool is not moving to the camera in an unspread position, as this most certainly will cause a collision
                GotoSafeZHeight(tester, runsettings);

                // Unspreading runs before the tool protection limits are switched back to the
                // sensors' own limits. Spread uses the opposite order.
                mu.OptimizeForCameraPosition(false);
                tester.SetToolProtectionLimits(false, true, "set tool protection back to sensors tool protection");
            }
        }

        /// <summary>
        /// Acts only when the unit is not already spread, so repeated calls are harmless no-ops.
        /// </summary>
        internal static void Spread(ITester tester, RunSettings runsettings)
        {
            var mu = tester?.MeasurementUnit;
            if (tester == null || runsettings == null || mu == null)
            {
                return;
            }

            if (!mu.InBetween2Sensors)
            {
                //first make sure the tool is not moving to the camera in an unspread position, as this most certainly will cause a collision
                GotoSafeZHeight(tester, runsettings);

                // The tool protection limits for the between-sensors position are set before the
                // unit moves there.
                tester.SetToolProtectionLimits(true, true, "set tool protection to move to position between two sensors");
                mu.OptimizeForCameraPosition(true);
            }
        }
        #endregion

        #region TesterSpecificAutomationSettings
        //store the tester based automation settings here, only used as long as the automation is running
        private static Boolean _rememberedusetablemapping = false;
        /// <summary>
        /// Concentricity correction vectors saved per sensor serial number while correction is
        /// switched off, so that they can be written back later.
        /// </summary>
        private static readonly Dictionary<string, BaseXYVector> _rememberedconcentricitycorrections = new Dictionary<string, BaseXYVector>();
        /// <summary>
        /// Seeds the automation's table-mapping and concentricity flags from the tester's current
        /// state. Concentricity is turned on if any valid sensor with a p-axis has a non-zero
        /// correction vector.
        /// </summary>
        internal static void SetDefaultTesterSpecificAutomationSettings(ITester tester, AutomationModel.Entries.Automation automation)
        {
            if (tester == null || automation == null)
            {
                return;
            }


            const string functionname = ("TesterServices.SetDefaultTesterSpecificAutomationSettings");
            Trace.WriteLine(functionname + ", Set default automation settings for " + automation.AutomationName);

            //table mapping
            automation.UseTableMapping = tester.XYTableMapEnabled;
            Trace.WriteLine($"{functionname}, use table mapping: {automation.UseTableMapping}");


            //concentricity correction
            automation.UseConcentricityCorrection = false;
            //if any of the sensor has a concentricity correction vector then use concentricity correction
            var mu = tester.MeasurementUnit;
            if (mu == null)
            {
                // Returning here skips setting TesterSpecificDefaultsSet. A tester without a
                // measurement unit therefore leaves the defaults marked as unset, with
                // concentricity already forced to false.
                return;
            }
            var sensors = mu.SensorAssemblies;
            // Without a sensor list no sensor can have a correction.
            if (sensors != null)
            foreach (var s in sensors)
            {
                if (s != null && s.IsValid())
                {
                    if (s.Sensor is IHasPAxis ha && ha.Axis != null)
                    {
                        var conVec = ha.Axis.ConcentricityCorrectionVector;
                        // Both components must be non-zero to count. A vector of (0.5, 0) does not
                        // switch correction on.
                        if (conVec.x != 0 && conVec.y != 0)
                        {
                            automation.UseConcentricityCorrection = true;
                            break;
                        }
                    }
                }
            }
            // Set only after a complete scan, so callers can tell whether these defaults were
            // actually applied.
            automation.TesterSpecificDefaultsSet = true;
            Trace.WriteLine($"{functionname}, use concentricity correction: '{automation.UseConcentricityCorrection}'");
        }

        /// <summary>
        /// Saves the tester's current table-map flag into the shared static field.
        /// ResetTesterSpcificAutomationSettings later writes that value back, so this has to be
        /// called before the automation changes the flag.
        /// </summary>
        internal static void RemememberUseTableMapping(ITester tester)
        {
            _rememberedusetablemapping = tester.XYTableMapEnabled;
            Trace.WriteLine($"{nameof(TesterServices)}.{nameof(RemememberUseTableMapping)}, tester: '{tester.SerialNumber}', remembered enable table map: '{_rememberedusetablemapping}'");

        }


        /// <summary>
        /// Applies the table-map flag, then switches concentricity correction on or off for every
        /// valid sensor with a p-axis. Switching off saves each non-zero vector in the static
        /// dictionary and writes a zero vector to the axis. Switching on writes the saved vectors
        /// back and empties the dictionary. Failures in either part are handled and not rethrown.
        /// </summary>
        internal static void SetTesterSpecificAutomationSettings(ITester tester, bool usetablemap, bool useconcentricitycorrection)
        {
            if (tester == null)
            {
                return;
            }
            var functionname = $"{nameof(TesterServices)}.{nameof(SetTesterSpecificAutomationSettings)}, tester: '{ tester.SerialNumber}'";
            //using table map
            try
            {
                tester.UseTableMap(usetablemap);
                Trace.WriteLine($"{functionname}, enable table map: '{usetablemap}'");
            }
            catch (Exception ex)
            {
                // A failure to set the table map is handled here, so the concentricity part still
                // runs.
                Utils.HandleException(ex, false);
            }

            //concentricity correction, don't store this in any variables
            //temporarily set the correct settings
            //store the sensor level concetricity correction settings separately
            var mu = tester.MeasurementUnit;
            if (mu == null)
            {
                return;
            }

            try
            {
                //only switch the concentricity correction on or off if its different from the previous state (all concentricity corrections
                //have the same state. either all of them are on or all of them are off)

                bool doconconccheck = (useconcentricitycorrection) ? _rememberedconcentricitycorrections.Count > 0 : _rememberedconcentricitycorrections.Count == 0;//do the check only the first time enabling or disabling
                var sensors = mu.SensorAssemblies;
                if (sensors != null)

                {
                    Trace.WriteLine($"{functionname}, enable concentricity correction: '{useconcentricitycorrection}'");
                    int nrofsensorsok = 0;
                    if (doconconccheck)
                    {
                        foreach (var s in sensors)
                        {
                            if (s != null && s.IsValid())
                            {
                                if (s.Sensor is IHasPAxis ha && ha.Axis != null)
                                {
                                    if (useconcentricitycorrection)
                                    {
                                        //use the sensor level information
                                        if (_rememberedconcentricitycorrections.TryGetValue(s.Sensor.SerialNumber, out BaseXYVector conVec))
                                        {
                                            ha.Axis.ConcentricityCorrectionVector = conVec;
                                            nrofsensorsok++;
                                        }
                                    }
                                    else
                                    {
                                        var conVec = ha.Axis.ConcentricityCorrectionVector;
                                        if (conVec.x != 0 && conVec.y != 0)
                                        {
                                            // Add throws if two sensors share a serial number. The
                                            // outer catch then handles the exception, and sensors
                                            // not yet visited keep their correction.
                                            _rememberedconcentricitycorrections.Add(s.Sensor.SerialNumber, ha.Axis.ConcentricityCorrectionVector);
                                            ha.Axis.ConcentricityCorrectionVector = new BaseXYVector();
                                            nrofsensorsok++;
                                        }
                                    }
                                }
                            }
                        }
                        // The dictionary is cleared even for sensors whose serial had no saved
                        // entry. Anything not restored in this pass is dropped.
                        if (useconcentricitycorrection)
                        {
                            //Everything is set just forget it
                            _rememberedconcentricitycorrections.Clear();
                        }
                    }
                    // nrofsensorsok stays 0 when the check was skipped or no sensor qualified, so
                    // the second trace message covers both enabling and disabling.
                    if (nrofsensorsok > 0)
                    {
                        Trace.WriteLine($"  {functionname}, enable: '{useconcentricitycorrection}', performed for {nrofsensorsok} sensors");
                    }
                    else
                    {
                        Trace.WriteLine($"  {functionname}, enable: '{useconcentricitycorrection}', already enabled");
                    }

                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Restores the table-map flag saved by RemememberUseTableMapping, or false if it was never
        /// called, and re-enables concentricity correction from the saved vectors.
        /// </summary>
        internal static void ResetTesterSpcificAutomationSettings(ITester tester)
        {
            SetTesterSpecificAutomationSettings(tester, _rememberedusetablemapping, true);
        }

        #endregion

        #region moving robots

        /// <summary>
        /// Moves to the given position with the axes PositionWithEnabledAxes enables for it. No
        /// tool-to-camera conversion or safe-height move is done here, and ignoreWhenBusy is passed
        /// as null.
        /// </summary>
        internal static void GotoAbsPosition(ITester tester, Position position, Velocity velocity)
        {
            tester.GotoPosition((new PositionWithEnabledAxes(position)), velocity, ignoreWhenBusy: null);
        }

		/// <summary>
		/// Passes the action straight through to the tester's own WrapAroundMachineBusy. This
		/// helper adds no behaviour of its own.
		/// </summary>
		internal static void WrapAroundMachineBusy(ITester tester, Action action)
	    {
		    tester.WrapAroundMachineBusy(() =>
		    {
			    action.Invoke();
		    });
	    }

		/// <summary>
		/// Passes the action straight through to the tester's own WrapAroundMachineNotBusy.
		/// </summary>
		internal static void WrapAroundMachineNotBusy(ITester tester, Action action)
	    {
		    tester.WrapAroundMachineNotBusy(() =>
		    {
			    action.Invoke();
		    });
	    }

		/// <summary>
		/// Runs the action and then, even if it throws, brings the spread state back to what it was
		/// before the call. This only happens when the stage is not at the tool position and the
		/// state actually changed.
		/// </summary>
		internal static void WrapAroundSpread(ITester tester, RunSettings runsettings, Action action)
        {
            var mu = tester.MeasurementUnit;
            bool spread = mu.InBetween2Sensors;
            Trace.WriteLine($"WrapAroundSpread, Spread: {spread} ");
            try
            {
                Trace.WriteLine($"cancellation : {runsettings.CancellationToken.IsCancellationRequested}");
        		action.Invoke();
            }
            finally
            {
                //if the camera is not in the tool position then perform the same spread as it would be if the automation is still running
                if (tester.CurrentStagePosition != StagePosition.ToolPosition && spread != mu.InBetween2Sensors)
                {
                    if (spread)
                    {
                        Spread(tester, runsettings);
                    }
                    else
                    {
                        // Going back to the unspread state is skipped when the tester optimises
                        // the unit itself when moving to a camera position.
                        if(!tester.OptimizeMuWhenMovingToCameraPosition)
                        UnSpread(tester, runsettings);
                    }

                }
                Trace.WriteLine($"WrapAroundSpread, Spread: {mu.InBetween2Sensors} ");
            }
        }

        /// <summary>
        /// This method provides the toolToCamera offset without going in tooltoposition and without performing a spread. The goto position methods are like this.
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="tooltocameraprovider"></param>
        /// <param name="position">if the tester is not at tool position this is the position from which to calculate the tool to camera vector</param>
        /// <param name="spread">spread the measurement unit if the camera stage is not at tool position or if the unspread </param>
        internal static BaseXYZVector GetToolToCameraOffsetAndUnspreadIfNeeded(ITester tester,RunSettings runsettings, IToolToCameraProvider tooltocameraprovider, Position position, bool spread)
        {
            //is the tester already at ToolPos, then calculating a tool to camera offset (which takes a few 100ms) is unnecessary
            BaseXYZVector toolToCameraOffset = null;
            // At the tool position no offset is computed and null is returned. Callers then move
            // to the given position unchanged.
            var currentPosIsToolPos = tester.IsAtToolPosition;
            if (!currentPosIsToolPos)
            {
                //sensor specific toolToCamera offset
                if (tooltocameraprovider == null)
                {
                    // Without a provider, the offset comes from the tester for its current stage
                    // position, computed from the target position. The final true is passed where
                    // GetToolPosition passes false.
                    toolToCameraOffset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, position,true);
                }
                else
                {
                    toolToCameraOffset = tooltocameraprovider.GetToolToCameraOffset(position);
                }
            }
            else
            {
                //if the spread is not needed anymore and the tester is at the toolposition we should optimize the calculation
                if (!spread && tester.IsAtToolPosition)
                {
                    // Only reached at the tool position. It unspreads when the caller does not ask
                    // for a spread; otherwise the spread state is left unchanged here.
                    UnSpread(tester, runsettings);
                }
            }
            return toolToCameraOffset;
        }

        /// <summary>
        /// Homes the p-axis only when a measurement unit exists, and logs the reason first.
        /// </summary>
        internal static void HomePAxis(ITester tester, RunSettings runsettings)
        {
            var mu = tester.MeasurementUnit;
            //home p-axis
            if (mu != null)
            {
                runsettings.LogAutomationMessage = "Home p-axis before moving to set position";
                mu.Home(true);
            }
        }


        /// <summary>
        /// Same as GotoPosition, but the move is issued with MoveP false, so the p-axis is left
        /// where it is.
        /// </summary>
        internal static void GotoPositionWithoutPAxisMovement(ITester tester, RunSettings runsettings, EasyAutomation easyAutomation, IToolToCameraProvider tooltocameraprovider, Position position, Velocity velocity, bool useSafeHeight, bool spread = false, bool home = false)
        {
            GotoPosition(tester, runsettings,easyAutomation,tooltocameraprovider, position, velocity, useSafeHeight, spread, home, false);
        }
        
        /// <summary>
        /// Moves through the tester's fly-height move at the run's safe Z height. Failures are only
        /// rethrown while an automation is running; otherwise they are just handled.
        /// </summary>
        internal static void SafeGotoPosition(ITester tester, RunSettings runSettings, Position position, Velocity movespeed)
        {
            try
            {
                tester.GotoPositionWithFlyHeight(position, runSettings.SafeZHeight, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                if (tester.RunningAutomation)
                {
                    throw new ResolvableRunAutomationException("Error while moving", AutomationApplicationErrors.ErrorWhileMoving, ex);
                }
            }
        }

        /// <summary>
        /// Does nothing for a null position. Outside the tool position, the camera-referenced
        /// target is shifted by the tool-to-camera offset before the move. Any failure is handled
        /// and rethrown only while an automation is running.
        /// </summary>
        internal static void GotoPosition(ITester tester, RunSettings runsettings, EasyAutomation easyAutomation, IToolToCameraProvider tooltocameraprovider, Position position, Velocity velocity, bool useSafeHeight = true, bool spread = false, bool home = false, bool moveP=true)
        {
            try
            {
                if (position == null)
                {
                    return;
                }
                var goPos = new Position(position);

                
                BaseXYZVector toolToCameraOffset= GetToolToCameraOffsetAndUnspreadIfNeeded(tester, runsettings, tooltocameraprovider, position, spread);
                if (toolToCameraOffset != null)
                {
                    // The offset is added here, while GetToolPosition subtracts it. Target x 100
                    // with offset x 20 moves to x 120, and GetToolPosition at x 120 with the same
                    // offset gives back 100. The p value is never shifted.
                    var toolPos = new Position
                    {
                        x = position.x + toolToCameraOffset.x,
                        y = position.y + toolToCameraOffset.y,
                        z = position.z + toolToCameraOffset.z,
                        p = position.p
                    };
                    goPos = toolPos;
                }

                //go to save height
                if (useSafeHeight && easyAutomation?.IsEnabled != true || home)
                {
                    GotoSafeZHeight(tester, runsettings);
                }

                if(easyAutomation?.IsEnabled==true)
                {
                    GotoEasyAutomationSafeHeight(tester, runsettings, easyAutomation);
                }

                // Spreading or unspreading happens only at the tool position and only after the Z
                // move above, so the unit never changes while the tool may still be low.
                if (tester.IsAtToolPosition)
                {
                    if (spread)
                    {
                        Spread(tester, runsettings);
                    }
                    else
                    {
                        UnSpread(tester, runsettings);
                    }
                }
                if (home)
                {
                    HomePAxis(tester, runsettings);
                }

                //the last position is still valid if the proc.method isn't active
                //and goto the actual position
                tester.GotoPosition((new PositionWithEnabledAxes(goPos) { MoveP=moveP }), velocity, ignoreWhenBusy: true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
                if (tester.RunningAutomation)
                {
                    throw new ResolvableRunAutomationException("Error while moving", AutomationApplicationErrors.ErrorWhileMoving, ex);
                }
            }
        }

        /// <summary>
        /// Move the bond tool to a safe height
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="runSettings"></param>
        internal static void GotoSafeZHeight(ITester tester, RunSettings runSettings, EasyAutomation easyAutomation)
        {
            // Throws if easyAutomation is null, since IsEnabled is read without a null check.
            if (easyAutomation.IsEnabled)
            {
                GotoEasyAutomationSafeHeight(tester, runSettings, easyAutomation);
                return;
            }
            GotoSafeZHeight(tester, runSettings);
        }

        /// <summary>
        /// Move the bond tool to a safe height
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="runSettings"></param>
        internal static void GotoSafeZHeight(ITester tester, RunSettings runSettings)
        {
            var position = tester.GetPosition();
            double safeZ = runSettings.SafeZHeight;
            // Z moves to the safe height only when the current z is greater than the safe value.
            // Current z 5 with safe 10 moves nothing; current z 15 with safe 10 moves Z to 10 at
            // the run's maximum Z speed.
            if (safeZ < position.z)
            {
                tester.LinearAxisMoveAbsolute(LinearAxis.Z, safeZ, runSettings.MaxSpeed.z);
            }
        }
        /// <summary>
        /// Move the bond tool to a safe height
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="runSettings"></param>
        internal static void GotoEasyAutomationSafeHeight(ITester tester, RunSettings runSettings, EasyAutomation easyAutomation)
        {
            var position = tester.GetPosition();
            double safeZ = easyAutomation.SafeHeight;
            // Same rule as GotoSafeZHeight, but compared against the easy-automation safe height
            // instead of the run settings.
            if (safeZ < position.z)
            {
                tester.LinearAxisMoveAbsolute(LinearAxis.Z, safeZ, runSettings.MaxSpeed.z);
            }
        }

        /// <summary>
        /// Converts the current camera position into the tool position. An offset from the indexed
        /// automation is used only when its distinct offsets reduce to exactly one vector.
        /// Otherwise the provider-free overload below is used. Exceptions are handled and give
        /// null.
        /// </summary>
        internal static Position GetToolPosition(ITester tester, StagePosition stageposition, Entries.IndexedAutomation indexedautomation)
        {
            if (tester == null)
            {
                return null;
            }

            //get to current position
            var currentPos = tester.GetPosition();
            if (currentPos != null)
            {
                //if we are already at toolposition then return it
                if (tester.IsAtToolPosition)
                {
                    return currentPos;
                }

                
                try
                {
                    //sensor specific tool to camera vector for toolpos calculation
                    if (indexedautomation != null)
                    {

                        var toolToCameraOffsetList = FindFiducialHelpers.GetToolToCameraOffsetForAutomation(indexedautomation, stageposition, new List<BaseXYZVector>()).Distinct();
                        // Several distinct offsets mean the sensors disagree, and zero offsets
                        // mean there is no information, so in both cases the code falls back to
                        // the tester's own offset.
                        if (toolToCameraOffsetList?.ToList() is List<BaseXYZVector> toolToCameraOffsets && toolToCameraOffsets.Count == 1)
                        {
                            var toolToCameraOffset = toolToCameraOffsets.FirstOrDefault();
                            var toolPos = new Position
                            {
                                x = currentPos.x - toolToCameraOffset.x,
                                y = currentPos.y - toolToCameraOffset.y,
                                z = currentPos.z - toolToCameraOffset.z,
                                p = currentPos.p
                            };
                            return toolPos;
                        }
                    }
                    //sensor serial number independent tool to camera vector for toolpos calculation
                    return GetToolPosition(tester, stageposition, (IToolToCameraProvider)null);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the current position unchanged at the tool position. Otherwise it subtracts the
        /// provider's offset, or the tester's offset when no provider is given. It returns null
        /// when no position or offset is available or when an exception occurs.
        /// </summary>
        internal static Position GetToolPosition(ITester tester, StagePosition stageposition, IToolToCameraProvider tooltocameraprovider)
        {
            if (tester == null)
            {
                return null;
            }

            //get to current position
            var currentPos = tester.GetPosition();
            if (currentPos != null)
            {
                //if we are already at toolposition then return it
                if (tester.IsAtToolPosition)
                {
                    return currentPos;
                }

                try
                {
                    //sensor serial number independent tool to camera vector for toolpos calculation or arbitrary vector calculation
                    BaseXYZVector toolToCameraOffset = null;
                    if (tooltocameraprovider != null)
                    {
                        toolToCameraOffset = tooltocameraprovider.GetToolToCameraOffset(currentPos);
                    }
                    else
                    {
                        toolToCameraOffset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(stageposition, currentPos, false);
                    }


                    if (toolToCameraOffset != null)
                    {
                        var toolPos = new Position
                        {
                            x = currentPos.x - toolToCameraOffset.x,
                            y = currentPos.y - toolToCameraOffset.y,
                            z = currentPos.z - toolToCameraOffset.z,
                            p = currentPos.p
                        };



                        return toolPos;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
            return null;
        }

        /// <summary>
        /// Gives 1 when the head moves with the X axis and -1 otherwise, for use as a sign factor.
        /// </summary>
        internal static double GetColumnSignFromTester(ITester tester)
        {
            return tester.HeadMovesWithXAxis ? 1 : -1; 
        }
        #endregion
    }
}
