using System;

namespace AutomationModel.Entries
{
    using System.Xml.Serialization;
    using AutomationModel.Services;
    using WELRORA.CondorSigma;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// An automation offset entry
    /// </summary>
    [Serializable]
    public class OffsetEntry : AutomationEntry
    {
        /// <summary>
        /// Offset to set
        /// </summary>
        private Position _offset = new Position();
        /// <summary>
        /// Gets the type of the automation entry
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return AutomationModel.Resources.Set_offset; }
        }

        /// <summary>
        /// Gets or sets the offset to set
        /// </summary>
        public Position Offset
        {
            get
            {
                return this._offset;
            }
            set
            {
                // The setter raises no PropertyChanged, unlike the other properties, so bound
                // views do not see a replaced offset.
                this._offset = value;
            }
        }

        /// <summary>
        /// To run the dialog or not for this entry.
        /// </summary>
        bool _runDialog;

        /// <summary>
        /// Gets or sets a value indicating whether the dialog is run for this entry
        /// </summary>
        public bool RunDialog
        {
            get
            {
                return _runDialog;
            }
            set
            {
                if ( _runDialog != value)
                { 
                    _runDialog = value;
                    OnPropertyChanged(nameof(RunDialog));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the OffsetEntry class
        /// </summary>
        public OffsetEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.Offset;           
        }

        /// <summary>
        /// Set parent of this entry
        /// </summary>
        /// <param name="parent">The parent, the container containing this entry</param>
        public override void SetParent(AutomationEntryContainer parent)
        {
            base.SetParent(parent);
            // Every time easy automation reports any property change while it is enabled, the Z
            // part of the offset is forced to 0.
            this.Parent.EasyAutomation.PropertyChanged += (s, e) =>
            {
                if (Parent.EasyAutomation.IsEnabled)
                    this.Offset.z = 0;
          
            };
        }

        /// <summary>
        /// Execute this entry, set the offset
        /// </summary>
        /// <param name="indexedentry">The service which give some information about indexed devices an entries</param>
        /// <param name="useSafeZHeight">not used</param>
        /// <param name="error">not used</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The run settings take this entry's Offset object itself, so later changes to it,
            // such as zeroing Z, also show up in the current offset.
            this.GetActiveRunSettings().CurrentOffset = this.Offset;
        }

        public override string ToString()
        {
            return string.Format("Set offset entry, {0}", Offset);
        }
    }
}
