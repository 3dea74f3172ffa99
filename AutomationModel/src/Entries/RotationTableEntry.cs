using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;


    /// <summary>
    /// An automation rotation table entry
    /// </summary>
    [Serializable]
    public class RotationTableEntry : AutomationEntry
    {
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Rotation_table; }
        }

        /// <summary>
        /// Gets a value indicating whether the entry may be edited
        /// </summary>
        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Position to move to
        /// </summary>
        private double _postionInDegrees;

        /// <summary>
        /// Gets or sets the rotation table target position in degrees
        /// </summary>
        public double PositionInDegrees
        {
            get
            {
                return _postionInDegrees;
            }
            set
            {
                if (_postionInDegrees != value)
                {
                    _postionInDegrees = value;
                    OnPropertyChanged("PositionInDegrees");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the RotationTableEntry class
        /// </summary>
        public RotationTableEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.RotationTable;
        }

        /// <summary>
        /// Execute entry, Do rotate table
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">Not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {                        
            var testerControl = GetTester();
                        
            // Without a rotating table the entry does nothing and raises no error.
            if (testerControl.RotatingTable != null)
            {
                testerControl.RotatingTable.MoveTo(PositionInDegrees);
            }
        }
        
        public override string ToString()
        {
            var formatter = new FormatterAngleToUserPreference();

            // The angle is formatted in the user's preferred angle unit and culture only for
            // display; the stored value stays in degrees.
            var degrees = formatter.Convert(PositionInDegrees, typeof(string), null, UnitAnglePreset.Culture);
            return $"Rotation table entry, {degrees} {UnitAnglePreset.UnitInBrackets}";
        }
    }
}
