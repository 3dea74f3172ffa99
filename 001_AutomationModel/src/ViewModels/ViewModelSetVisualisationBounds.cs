using System.Windows.Input;
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Edits, in millimetres, the corners of the area the editor's overlay draws. The indexed
    /// automation only changes on Apply; bounds that span no area show the whole work area.
    /// </summary>
    public class ViewModelSetVisualisationBounds : SimpleINotifyPropertyChangedImplementation
    {
        private const double _millimetresPerMeter = 1000.0;

        private readonly IndexedAutomation _indexedAutomation;
        private double _left;
        private double _top;
        private double _right;
        private double _bottom;

        public ViewModelSetVisualisationBounds(IndexedAutomation indexedAutomation)
        {
            _indexedAutomation = indexedAutomation;
            var topleft = indexedAutomation?.VisualisationBoundsTopLeft;
            var bottomright = indexedAutomation?.VisualisationBoundsBottomRight;
            Left = (topleft?.x ?? 0) * _millimetresPerMeter;
            Top = (topleft?.y ?? 0) * _millimetresPerMeter;
            Right = (bottomright?.x ?? 0) * _millimetresPerMeter;
            Bottom = (bottomright?.y ?? 0) * _millimetresPerMeter;

            TakeTopLeftCommand = new RelayCommand(TakeTopLeft, "ViewModelSetVisualisationBounds.TakeTopLeft");
            TakeBottomRightCommand = new RelayCommand(TakeBottomRight, "ViewModelSetVisualisationBounds.TakeBottomRight");
            ResetCommand = new RelayCommand(Reset, "ViewModelSetVisualisationBounds.Reset");
        }

        public double Left
        {
            get { return _left; }
            set { _left = value; OnPropertyChanged("Left"); }
        }

        public double Top
        {
            get { return _top; }
            set { _top = value; OnPropertyChanged("Top"); }
        }

        public double Right
        {
            get { return _right; }
            set { _right = value; OnPropertyChanged("Right"); }
        }

        public double Bottom
        {
            get { return _bottom; }
            set { _bottom = value; OnPropertyChanged("Bottom"); }
        }

        public ICommand TakeTopLeftCommand { get; }
        public ICommand TakeBottomRightCommand { get; }
        public ICommand ResetCommand { get; }

        /// <summary>
        /// Writes the corners to the indexed automation, which redraws the overlay.
        /// </summary>
        public void Apply()
        {
            if (_indexedAutomation == null)
            {
                return;
            }
            _indexedAutomation.VisualisationBoundsTopLeft = new Position { x = Left / _millimetresPerMeter, y = Top / _millimetresPerMeter };
            _indexedAutomation.VisualisationBoundsBottomRight = new Position { x = Right / _millimetresPerMeter, y = Bottom / _millimetresPerMeter };
        }

        /// <summary>
        /// The top-left corner becomes the current stage position.
        /// </summary>
        private void TakeTopLeft()
        {
            var position = GetTesterPosition();
            if (position != null)
            {
                Left = position.x * _millimetresPerMeter;
                Top = position.y * _millimetresPerMeter;
            }
        }

        private void TakeBottomRight()
        {
            var position = GetTesterPosition();
            if (position != null)
            {
                Right = position.x * _millimetresPerMeter;
                Bottom = position.y * _millimetresPerMeter;
            }
        }

        /// <summary>
        /// All corners at zero: the whole default work area is shown again.
        /// </summary>
        private void Reset()
        {
            Left = 0;
            Top = 0;
            Right = 0;
            Bottom = 0;
        }

        private Position GetTesterPosition()
        {
            return _indexedAutomation?.Item?.GetTester()?.GetPosition();
        }
    }
}
