/*
 * Runs an editable automation step that searches for a surface with the active sensor, backs off a
 * set distance and records the Z height it ends at. Execute clears the stored height, unspreads
 * and brings the parent to tool position. It then runs FindSurface with the landing force, speed
 * and maximum search distance, moves Z relatively by minus MoveUpAfterSurfaceDetectDistance, calls
 * ClampTool(false) and stores the Z position. CalculatePosition publishes that height through
 * PositionWithIsRelative.DetectedZHeight, and GetDetectSurfaceZHeight returns it, so both see a
 * value only after a successful Execute. Action runs Execute only at tool position and when not
 * between two sensors.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Threading;
using System.Globalization;

namespace AutomationModel.Entries
{
    [Serializable]
    public class DetectSurfaceEntry : AutomationEntry, IAutomationEntryThatSetsZHeight
    {
        /// <summary>
        /// Defaults: landing force 0.1, landing velocity 0.0005, search distance 0.002 and back-off
        /// distance 0.0001. Execute scales the back-off by 1e6 to report micrometres, so the
        /// back-off is 100.0 µm.
        /// </summary>
        double _LandingForce = 0.1;
        double _LandingVelocity = 0.0005;
        double _MaxMoveDistance = 0.002;
        double _MoveUpAfterSurfaceDetectDistance = 0.0001;
        /// <summary>
        /// Null until a detection succeeds, and reset at the start of every Execute so no height
        /// from an earlier run survives.
        /// </summary>
        double? _zheight;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override string TypeName
        {
            get { return Resources.Detect_surface; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public double LandingForce
        {
            get { return _LandingForce; }
            set
            {
                if (value != _LandingForce)
                {
                    _LandingForce = value;
                    OnPropertyChanged("LandingForce");
                }
            }
        }                                                                                                                                  
                                                                                                                                           
        public double LandingVelocity                                                                                                      
        {                                                                                                                                  
            get { return _LandingVelocity; }                                                                                               
            set                                                                                                                            
            {                                                                                                                              
                if (value != _LandingVelocity)                                                                                             
                {                                                                                                                          
                    _LandingVelocity = value;                                                                                              
                    OnPropertyChanged("LandingVelocity");                                                                                  
                }                                                                                                                          
            }                                                                                                                              
        }                                                                                                                                  
                                                                                                                                           
        public double MaxMoveDistance                                                                                                      
        {                                                                                                                                  
            get { return _MaxMoveDistance; }                                                                                               
            set                                                                                                                            
            {                                                                                                                              
                if (value != _MaxMoveDistance)                                                                                             
                {                                                                                                                          
                    _MaxMoveDistance = value;                                                                                              
                    OnPropertyChanged("MaxMoveDistance");                                                                                  
                }                                                                                                                          
            }                                                                                                                              
        }                                                                                                                                  
                                                                                                                                           
        public double MoveUpAfterSurfaceDetectDistance                                                                                     
        {                                                                                                                                  
            get { return _MoveUpAfterSurfaceDetectDistance; }                                                                              
            set                                                                                                                            
            {                                                                                                                              
                if (value != _MoveUpAfterSurfaceDetectDistance)                                                                            
                {                                                                                                                          
                    _MoveUpAfterSurfaceDetectDistance = value;                                                                             
                    OnPropertyChanged("MoveUpAfterSurfaceDetectDistance");                                                                 
                }                                                                                                                          
            }                                                                                                                              
        }                                                                                                                                  
                                                                                                                                           
        public DetectSurfaceEntry()                                                                                                        
        {                                                                                                                                  
            CommandType = (byte)ENAutomationCommandTypes.DetectSurface;                                                                    
        }                                                                                                                                  
                                                                                                                                           
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // Passes on the stored height, which is null if no detection has succeeded. The input
            // position comes back unchanged, and the fiducial and start position arguments are not
            // used.
            PositionWithIsRelative.DetectedZHeight = _zheight;
            return poswithisrelative;
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var t = GetTester();
            RunSettings runSettings = GetActiveRunSettings();
            // Cleared first, so a missing sensor, an abort or an exception all leave the height
            // null.
            _zheight = null;
            // Unspreading and moving the parent to tool position come before any sensor use.
            AutomationModel.Services.TesterServices.UnSpread(t, runSettings);
            Parent.ToolPosition(true);
            ISensorAssembly sensorAssembly = t.CurrentlyActiveSensorAssembly;
            // Without an active sensor assembly that has a sensor, Execute returns quietly: no
            // search, no error and the height stays null.
            if (sensorAssembly != null && sensorAssembly.Sensor != null)
            {
                var touchdownParameters = new TouchdownParameters { LandingForce = LandingForce, LandingSpeed = LandingVelocity, MaxDistanceFindSurface = MaxMoveDistance };

                SetRunAutomationMessage(string.Format("Detecting surface: {0}", touchdownParameters));

                // CancellationToken.None means the search cannot be cancelled through a token, and
                // an abort is seen only through AbortInProgress afterwards.
                t.FindSurface(touchdownParameters, CancellationToken.None);
                
                // An abort during the search becomes a RunAutomationException with
                // SurfaceNotdetected, and the height stays null.
                if (t.AbortInProgress)
                {
                    throw new RunAutomationException("Aborted, surface not detected", AutomationApplicationErrors.SurfaceNotdetected);
                }
                SetRunAutomationMessage(string.Format("Surface detected: {0}", touchdownParameters));

                Position z = t.GetPosition(true, true);
                z.z = z.z - MoveUpAfterSurfaceDetectDistance;
                // F1 with 1e6 scaling turns the back-off distance into micrometres, for example
                // 0.0001 becomes "100.0 [µm]".
                SetRunAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Moving up after surface detection: {0:F1} [µm]", 1.0e6 * MoveUpAfterSurfaceDetectDistance));
                // The relative Z move uses the negative back-off distance and runs at the landing
                // velocity, not at a separate travel speed.
                t.LinearAxisMoveRelative(LinearAxis.Z, -MoveUpAfterSurfaceDetectDistance, LandingVelocity);
                SetRunAutomationMessage(string.Format(CultureInfo.InvariantCulture, "Move after surface detection performed: {0:F1} [µm]", 1.0e6 * MoveUpAfterSurfaceDetectDistance));

                // The clamp is released after the back-off and before the final position is read.
                t.ClampTool(false);

                // The height is read after the back-off, so it is the contact Z shifted by
                // MoveUpAfterSurfaceDetectDistance, not the contact point itself.
                var tempZHeigh = t.GetPosition(true, true);
                _zheight = tempZHeigh.z;
            }
        }

        /// <summary>
        /// Lets a user trigger detection by hand, guarded by where the tester currently is.
        /// </summary>
        public override void Action(IndexedAutomationEntry indexedentry)
        {
            var t = GetTester();
            var measurementUnit = t.MeasurementUnit;
            // All three must hold: tester at tool position, a measurement unit present, and that
            // unit not between two sensors. A null measurement unit counts as a failure.
            if (t.IsAtToolPosition && measurementUnit != null && measurementUnit.InBetween2Sensors == false)
            {
                // Safe Z height is passed as true, and error keeps its default false.
                Execute(indexedentry, true); 
            }
            else
            {
                // On a failed guard the message is posted and a SurfaceNotdetected exception is
                // thrown, even though no search was tried.
                string message = "Detect surface action can only be performed at tool position when not in between sensors";
                SetRunAutomationMessage(message);
                throw new RunAutomationException(message, AutomationApplicationErrors.SurfaceNotdetected);
            }
        }

        public override string ToString()
        {
            FormatterForceToUserPreference forceuserpreference = new FormatterForceToUserPreference();
            FormatterLengthToUserPreference lengthuserpreference = new FormatterLengthToUserPreference();

            object strForce = forceuserpreference.Convert(LandingForce, typeof(string), null, UnitForcePreset.Culture);
            // Velocity goes through the length formatter and is labelled as length unit per second
            // in the text.
            object strVelocity = lengthuserpreference.Convert(LandingVelocity, typeof(string), null, UnitLengthPreset.Culture);
            object strSearchDistance = lengthuserpreference.Convert(MaxMoveDistance, typeof(string), null, UnitLengthPreset.Culture);
            object strDistanceFromSurface = lengthuserpreference.Convert(MoveUpAfterSurfaceDetectDistance, typeof(string), null, UnitLengthPreset.Culture);

            return string.Format("Detect surface entry, landing force {0} {1}, landing speed {2} [{3}/s], search distance {4} [{5}], distance from surface {6} [{7}]",
                strForce, UnitForcePreset.UnitInBrackets, strVelocity, UnitLengthPreset.UnitInBrackets, strSearchDistance, UnitLengthPreset.UnitInBrackets, strDistanceFromSurface, UnitLengthPreset.UnitInBrackets);
        }

        /// <summary>
        /// Gives out the same stored height that CalculatePosition publishes: null before a
        /// successful Execute and from the start of each new Execute.
        /// </summary>
        public void GetDetectSurfaceZHeight(out double? zheight)
        {
            zheight = _zheight;
        }
    }
}
