using System;
using WELRORA.CameraUtils.Views;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

using AutomationModel.Entries;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Graphical representation of the work area with the entries of the automation, drawn over
    /// the live camera image when one is shown.
    /// </summary>
    public class ViewModelGraphicalOverlay : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        private ICameraApi _camera;
        private bool _liveImage;
        private UserControlCameraWithOverlay _cameraPreview;

        public ViewModelGraphicalOverlay(ITester tester, ICameraApi camera, IndexedAutomation indexedAutomation)
        {
            Tester = tester;
            _camera = camera;
            IndexedAutomation = indexedAutomation;
        }

        public ITester Tester { get; private set; }

        public IndexedAutomation IndexedAutomation { get; private set; }

        public ICameraApi Camera
        {
            get { return _camera; }
            set
            {
                _camera = value;
                OnPropertyChanged("Camera");
            }
        }

        public bool LiveImage
        {
            get { return _liveImage; }
            set
            {
                _liveImage = value;
                OnPropertyChanged("LiveImage");
            }
        }

        public UserControlCameraWithOverlay CameraPreview
        {
            get { return _cameraPreview; }
            set
            {
                _cameraPreview = value;
                OnPropertyChanged("CameraPreview");
            }
        }

        public void Dispose()
        {
            CameraPreview = null;
            _camera = null;
            IndexedAutomation = null;
        }
    }
}
