using System.Xml.Serialization;

namespace AutomationModel
{
    /// <summary>
    /// A taught fiducial mark: the base mark data plus the recognition program, the image offset
    /// found when it was taught and the result holder the recognition API fills.
    /// </summary>
    public class Fiducial : BaseFiducial
    {
        private byte[] _theFiducialParameters;
        private double _offsetX;
        private double _offsetY;

        public Fiducial()
        {
        }

        /// <summary>
        /// Named "{name} {cnt}" with order cnt, as the base mark.
        /// </summary>
        public Fiducial(string name, int cnt) : base(name, cnt)
        {
        }

        /// <summary>
        /// The recognition program of the fiducial API; null when the standard API is used.
        /// </summary>
        public byte[] TheFiducialParameters
        {
            get { return _theFiducialParameters; }
            set
            {
                _theFiducialParameters = value;
                OnPropertyChanged(nameof(TheFiducialParameters));
            }
        }

        public double OffsetX
        {
            get { return _offsetX; }
            set
            {
                if (_offsetX != value)
                {
                    _offsetX = value;
                    OnPropertyChanged(nameof(OffsetX));
                }
            }
        }

        public double OffsetY
        {
            get { return _offsetY; }
            set
            {
                if (_offsetY != value)
                {
                    _offsetY = value;
                    OnPropertyChanged(nameof(OffsetY));
                }
            }
        }

        /// <summary>
        /// Run-time result of the last recognition, shown by the monitor and editor controls; not
        /// stored with the automation.
        /// </summary>
        [XmlIgnore]
        public object FiducialResult { get; set; }
    }
}
