/*
 * Automation entry holding camera settings for one stage position. Most properties raise a change
 * notification only when the value actually changes, while CameraExposure and CameraFocusArea
 * notify on every assignment. Execute copies all seven settings into the active run settings.
 * Then, when the tester can supply a camera for CameraPosition, it pushes exposure and focus area
 * onto that camera directly.
 */
using System;
using System.Drawing;

using AutomationModel.Services;

using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    [Serializable]
    public class CameraSettingsEntry : AutomationEntry
    {
        public CameraSettingsEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CameraSettings;
        }

        /// <summary>
        /// New entries target StagePosition.Camera until changed.
        /// </summary>
        private StagePosition _CameraPosition = StagePosition.Camera;
        [System.Xml.Serialization.XmlIgnore] 
        public override bool SupportEditCamera => true;

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName => Resources.Camera_photo_video;
        /// <summary>
        /// Default used until TravelDistanceFindFocus is set, and copied unchanged into the run
        /// settings on execution.
        /// </summary>
        private double _travelDistanceFindFocus = 0.00006;
        public StagePosition CameraPosition
        {
            get => _CameraPosition;
            set
            {
                if (_CameraPosition != value)
                {
                    _CameraPosition = value;
                    OnPropertyChanged(nameof(CameraPosition));
                }
            }
        }

        private byte[] _cameraExposure;

        /// <summary>
        /// The setter keeps the given array reference rather than a copy, so later edits to that
        /// array through another reference show up here without a change notification.
        /// </summary>
        public byte[] CameraExposure
        {
            get => _cameraExposure;
            set
            {
                _cameraExposure = value;
                OnPropertyChanged(nameof(CameraExposure));
            }
        }

        private Rectangle? _cameraFocusArea;

        /// <summary>
        /// Null is a valid value and is passed as is to both the run settings and the camera's
        /// FocusArea.
        /// </summary>
        public Rectangle? CameraFocusArea
        {
            get => _cameraFocusArea;
            set
            {
                _cameraFocusArea = value;
                OnPropertyChanged(nameof(CameraFocusArea));
            }
        }

        private bool _autoFocus;

        public bool AutoFocus
        {
            get => _autoFocus;
            set
            {
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    OnPropertyChanged(nameof(AutoFocus));
                }
            }
        }

        private bool _overruleCameraFocusSettings;

        public bool OverruleCameraFocusSettings
        {
            get => _overruleCameraFocusSettings;
            set
            {
                if (_overruleCameraFocusSettings != value)
                {
                    _overruleCameraFocusSettings = value;
                    OnPropertyChanged(nameof(OverruleCameraFocusSettings));
                }
            }
        }

        private int _nrOfPicturesPerTravelDistance;

        public int NrOfPicturesPerTravelDistance
        {
            get => _nrOfPicturesPerTravelDistance;
            set
            {
                if (_nrOfPicturesPerTravelDistance != value)
                {
                    _nrOfPicturesPerTravelDistance = value;
                    OnPropertyChanged(nameof(NrOfPicturesPerTravelDistance));
                }
            }
        }

        public double TravelDistanceFindFocus
        {
            get => _travelDistanceFindFocus;
            set
            {
                if (_travelDistanceFindFocus != value)
                {
                    _travelDistanceFindFocus = value;
                    OnPropertyChanged(nameof(TravelDistanceFindFocus));
                }
            }
        }

        /// <summary>
        /// The run settings are written before the camera lookup, so they are updated even when no
        /// tester or no camera for the position is available; in that case nothing is sent to a
        /// camera. The indexed entry and both flags are not used here.
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings runSettings = GetActiveRunSettings();
            runSettings.CameraExposure = CameraExposure;
            runSettings.CameraPosition = CameraPosition;
            runSettings.CameraFocusArea = CameraFocusArea;
            runSettings.AutoFocus = AutoFocus;
            runSettings.OverruleCameraFocusSettings = OverruleCameraFocusSettings;
            runSettings.NrOfPicturesPerTravelDistance = NrOfPicturesPerTravelDistance;
            runSettings.TravelDistanceFindFocus = TravelDistanceFindFocus;

            // The null-conditional call makes a missing tester behave the same as a position
            // without a camera.
            var camera = GetTester()?.CameraFromStagePosition(CameraPosition);
            if (camera != null)
            {
                // Exposure is applied through the service, which also receives a message naming
                // the camera's serial number; the focus area is set afterwards.
                TesterServices.AppliedCameraExposure(camera, CameraExposure,
                    "Applying Camera exposure settings to camera with serial number: " + camera?.SerialNumber);
                camera.FocusArea = CameraFocusArea;
            }
        }

        public override string ToString()
        {
            return $"Camera settings entry, Stage position: {CameraPosition}";
        }
    }
}
