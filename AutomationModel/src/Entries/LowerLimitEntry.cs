/*
 * Sets the tester's Z lower limit, either at the current position or at a stored Z value. Execute
 * first calls the un-spread service and switches the parent to tool position, then sets the limit.
 * ToString shows the stored Z in the user's length unit.
 */
using System;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LowerLimitEntry : AutomationEntry
    {
        private bool _UseCurrentPosition;

        private double _zPosition;

        public LowerLimitEntry()
            : base()
        {
            CommandType = (byte)ENAutomationCommandTypes.LowerLimit;
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Lower_limit;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public bool UseCurrentPosition
        {
            get => _UseCurrentPosition;
            set
            {
                if (_UseCurrentPosition == value)
                {
                    return;
                }

                _UseCurrentPosition = value;
                OnPropertyChanged("UseCurrentPosition");
            }
        }

        public double ZPosition
        {
            get => _zPosition;
            set
            {
                var zprec = value;
                // Compares doubles exactly, so only an identical value skips the notification.
                if (zprec == _zPosition)
                {
                    return;
                }

                _zPosition = zprec;
                OnPropertyChanged("ZPosition");
            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();

            // Un-spreading and the switch to tool position always run before the limit is set, in
            // this order.
            TesterServices.UnSpread(tester, GetActiveRunSettings());

            Parent.ToolPosition(false);
            // With UseCurrentPosition, the overload without a Z value is called and ZPosition is
            // ignored.
            if (UseCurrentPosition)
            {
                tester.SetLowerlimit();
            }
            else
            {
                tester.SetLowerlimit(ZPosition);
            }
        }

        public override string ToString()
        {
            // Z is converted using the length preset's culture and followed by its unit in
            // brackets; in current-position mode this text is built but not shown.
            var unit = new FormatterLengthToUserPreference();
            var positionString = string.Format("Z position: {0} {1}",
                unit.Convert(ZPosition, typeof(string), null, UnitLengthPreset.Culture), UnitLengthPreset.UnitInBrackets);

            string description = UseCurrentPosition ? "current position" : positionString;

            return "Lower limit entry, " + description;
        }
    }
}
