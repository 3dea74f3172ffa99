using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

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
    }
}
