/*
 * Keeps the easy-automation enable flag and three heights in one serializable object that raises
 * change notifications. Each setter assigns and notifies only when the new value differs from the
 * stored one, so setting the same value again raises no event.
 */
using System;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    /// <summary>
    /// Heights used by an easy automation: the safe height to travel at, the height to align at
    /// and the height of the sample. Stored once, on the root automation.
    /// </summary>
    [Serializable]
    public class EasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// A new instance starts disabled with every height at 0.0 until a setter or
        /// deserialization assigns values.
        /// </summary>
        private bool _isEnabled;
        private double _safeHeight;
        private double _alignmentHeight;
        private double _sampleHeight;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    // nameof keeps the notified name in step with the property if it is renamed.
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }

        public double SafeHeight
        {
            get { return _safeHeight; }
            set
            {
                // The compare is exact: setting 1.0 over 1.0 raises nothing, while 1.0000001 over
                // 1.0 assigns and notifies once.
                if (_safeHeight != value)
                {
                    _safeHeight = value;
                    OnPropertyChanged(nameof(SafeHeight));
                }
            }
        }

        public double AlignmentHeight
        {
            get { return _alignmentHeight; }
            set
            {
                if (_alignmentHeight != value)
                {
                    _alignmentHeight = value;
                    OnPropertyChanged(nameof(AlignmentHeight));
                }
            }
        }

        public double SampleHeight
        {
            get { return _sampleHeight; }
            set
            {
                if (_sampleHeight != value)
                {
                    _sampleHeight = value;
                    OnPropertyChanged(nameof(SampleHeight));
                }
            }
        }
    }
}
