using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using System.ComponentModel;

namespace AutomationModel.Entries
{
    /// <summary>
    /// UseLeadframeIndex that can be used within a MarkerMatrixEntry container
    /// </summary>
    [Serializable]
    public class UseLeadframeIndex : MatrixElementEntry
    {
        int _row = 1;
        bool _performAlignment = true;
        Dictionary<int, string> _columnElementsItemSource;
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public UseLeadframeIndex()
        {
        }
        /// <summary>
        /// This element contains Column element items
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, string> ColumnElementsItemSource
        {
            get
            {
                return _columnElementsItemSource;
            }
            set
            {
                if (this._columnElementsItemSource != value)
                {
                    this._columnElementsItemSource = value;
                    OnPropertyChanged("ColumnElementsItemSource");
                }
            }
        }

        /// <summary>
        /// Specific type name for entry type, is shown in editor [Parent.Type] element for each entry and is used for specific item editors. This is initialized with the entrytype name of UseLeadframeIndex
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Use_Leadframe_Index; }
        }
        /// <summary>
        /// The row of the element, always 1
        /// </summary>
        public override int Row
        {
            get
            {
                return _row;
            }
            set
            {
                // Whatever value is assigned, the row is always 1, so deserialized or edited
                // values cannot change it.
                _row = 1;
            }
        }
        /// <summary>
        /// Property for Description is overwritten to prevent property editor to show it. Setting it has no effect.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return base.Description;
            }
            // Empty on purpose, so the editor and deserialization cannot change the description.
            set
            {
            }
        }
        /// <summary>
        /// Flag indicating if the alignment should be performed using the fiducial elements
        /// </summary>
        public bool PerformAlignment
        {
            get
            {
                return _performAlignment;
            }
            set
            {
                if (_performAlignment != value)
                {
                    _performAlignment = value;
                    OnPropertyChanged("PerformAlignment");
                }
            }
        }
        /// <summary>
        /// Executes the entry
        /// </summary>
        /// <param name="indexedentry">The indexed entry that should be executed now</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // no activity for Column element item - "use leadframe index"
        }
        /// <summary>
        /// Overrides the ToString method. See inherited method from base.
        /// </summary>
        /// <returns>A description.</returns>
        public override string ToString()
        {
            return string.Format("Use leadframe index, Index: {0}", this.Column.ToString());
        }
    }
}
