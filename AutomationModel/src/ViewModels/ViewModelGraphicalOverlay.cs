using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using WELRORA.CameraUtils.Views;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

using AutomationModel.Entries;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Graphical representation of the work area: the containers of the automation as boxes and
    /// the positioned entries as points, in microns like the entries' AbsoluteStartPoint and
    /// AbsoluteEndPoint. While the live image is on, the camera preview is shown instead.
    /// </summary>
    public class ViewModelGraphicalOverlay : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        // Default work area in meters, the same as the editor's XMaxWorkArea and YMaxWorkArea.
        private const double _defaultWorkAreaWidth = 0.375;
        private const double _defaultWorkAreaHeight = 0.175;
        private const double _micronsPerMeter = 1000000;

        private ICameraApi _camera;
        private bool _liveImage;
        private UserControlCameraWithOverlay _cameraPreview;
        private IndexedAutomation _indexedAutomation;
        private readonly ObservableCollection<IndexedAutomationEntryContainer> _subscribedContainers = new ObservableCollection<IndexedAutomationEntryContainer>();
        private bool _refreshPending;

        /// <summary>
        /// Top left of the shown area, in microns; the drawing is shifted by its negative.
        /// </summary>
        private double _originX;
        private double _originY;

        public ViewModelGraphicalOverlay(ITester tester, ICameraApi camera, IndexedAutomation indexedAutomation)
        {
            _camera = camera;
            _indexedAutomation = indexedAutomation;
            if (_indexedAutomation != null)
            {
                _indexedAutomation.PropertyChanged += IndexedAutomation_PropertyChanged;
            }
            Refresh();
        }

        /// <summary>
        /// Camera of the current stage position; null when there is none.
        /// </summary>
        public ICameraApi Camera
        {
            get { return _camera; }
            set
            {
                if (_camera != value)
                {
                    _camera = value;
                    OnPropertyChanged("Camera");
                }
            }
        }

        public bool LiveImage
        {
            get { return _liveImage; }
            set
            {
                if (_liveImage != value)
                {
                    _liveImage = value;
                    OnPropertyChanged("LiveImage");
                    OnPropertyChanged("ShowWorkArea");
                }
            }
        }

        /// <summary>
        /// Live camera preview; null while the live image is off.
        /// </summary>
        public UserControlCameraWithOverlay CameraPreview
        {
            get { return _cameraPreview; }
            set
            {
                if (_cameraPreview != value)
                {
                    _cameraPreview = value;
                    OnPropertyChanged("CameraPreview");
                    OnPropertyChanged("ShowWorkArea");
                }
            }
        }

        /// <summary>
        /// The work area drawing is shown unless a live preview is.
        /// </summary>
        public bool ShowWorkArea => !LiveImage || CameraPreview == null;

        /// <summary>
        /// Containers of the automation (not the root), drawn as boxes.
        /// </summary>
        public ObservableCollection<IndexedAutomationEntry> Containers { get; } = new ObservableCollection<IndexedAutomationEntry>();

        /// <summary>
        /// Entries that are no containers, drawn as points (or boxes when they have an end point).
        /// </summary>
        public ObservableCollection<IndexedAutomationEntry> Entries { get; } = new ObservableCollection<IndexedAutomationEntry>();

        /// <summary>
        /// False mirrors x against ScaleBounds (the converters' right-side flag).
        /// </summary>
        public bool IsRight { get; set; } = true;

        /// <summary>
        /// Bound in microns that x is mirrored against when IsRight is false.
        /// </summary>
        public double ScaleBounds { get; private set; }

        /// <summary>
        /// Left of the drawing within the shown area, so that the area's left edge comes to the
        /// left.
        /// </summary>
        public double DrawingLeft => -_originX;

        public double DrawingTop => -_originY;

        public double AreaWidth { get; private set; }

        public double AreaHeight { get; private set; }

        /// <summary>
        /// Size of a point without end point, in microns.
        /// </summary>
        public double PointSize { get; private set; }

        /// <summary>
        /// Line width of the container boxes, in microns.
        /// </summary>
        public double StrokeThickness => PointSize / 5;

        /// <summary>
        /// Reads the visualisation bounds and collects the entries to draw again.
        /// </summary>
        public void Refresh()
        {
            UpdateBounds();
            UnsubscribeContainers();
            Containers.Clear();
            Entries.Clear();
            if (_indexedAutomation != null)
            {
                Collect(_indexedAutomation);
            }
        }

        private void UpdateBounds()
        {
            Position topleft = _indexedAutomation?.VisualisationBoundsTopLeft;
            Position bottomright = _indexedAutomation?.VisualisationBoundsBottomRight;
            // Bounds that span no area are not set, so the whole default work area is shown.
            if (topleft != null && bottomright != null && bottomright.x > topleft.x && bottomright.y > topleft.y)
            {
                _originX = topleft.x * _micronsPerMeter;
                _originY = topleft.y * _micronsPerMeter;
                AreaWidth = (bottomright.x - topleft.x) * _micronsPerMeter;
                AreaHeight = (bottomright.y - topleft.y) * _micronsPerMeter;
            }
            else
            {
                _originX = 0;
                _originY = 0;
                AreaWidth = _defaultWorkAreaWidth * _micronsPerMeter;
                AreaHeight = _defaultWorkAreaHeight * _micronsPerMeter;
            }
            ScaleBounds = _originX + AreaWidth;
            PointSize = Math.Max(AreaWidth, AreaHeight) / 100;
            OnPropertyChanged("DrawingLeft");
            OnPropertyChanged("DrawingTop");
            OnPropertyChanged("AreaWidth");
            OnPropertyChanged("AreaHeight");
            OnPropertyChanged("ScaleBounds");
            OnPropertyChanged("PointSize");
            OnPropertyChanged("StrokeThickness");
        }

        private void Collect(IndexedAutomationEntryContainer container)
        {
            container.CollectionChanged += Container_CollectionChanged;
            _subscribedContainers.Add(container);
            foreach (var entry in container.ContainerItems)
            {
                if (entry is IndexedAutomationEntryContainer subcontainer)
                {
                    Containers.Add(subcontainer);
                    Collect(subcontainer);
                }
                else
                {
                    Entries.Add(entry);
                }
            }
        }

        private void UnsubscribeContainers()
        {
            foreach (var container in _subscribedContainers)
            {
                container.CollectionChanged -= Container_CollectionChanged;
            }
            _subscribedContainers.Clear();
        }

        /// <summary>
        /// A change deep in the tree is reported by every enclosing container, and a rebuild adds
        /// entries one by one, so the refresh is queued once on the dispatcher instead of run for
        /// each report.
        /// </summary>
        private void Container_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_refreshPending)
            {
                return;
            }
            _refreshPending = true;
            Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _refreshPending = false;
                Refresh();
            }));
        }

        private void IndexedAutomation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IndexedAutomationEntryContainer.VisualisationBoundsTopLeft)
                || e.PropertyName == nameof(IndexedAutomationEntryContainer.VisualisationBoundsBottomRight))
            {
                UpdateBounds();
            }
        }

        public void Dispose()
        {
            UnsubscribeContainers();
            if (_indexedAutomation != null)
            {
                _indexedAutomation.PropertyChanged -= IndexedAutomation_PropertyChanged;
            }
            Containers.Clear();
            Entries.Clear();
            CameraPreview = null;
            _camera = null;
            _indexedAutomation = null;
        }
    }
}
