/*
 * Stores a leadframe type name and, when run, passes it to the tester as the selected leadframe.
 * LeadframeTypes holds the list of choices offered for editing. Execute does not check that the
 * chosen name is in that list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeSelectLeadframeType : AutomationEntry
    {
        /// <summary>
        /// Protected, so derived classes can write it directly without the change notification that
        /// the property raises.
        /// </summary>
        protected string _leadFrameType;
        private List<string> _leadframeTypes;

        public LeadframeSelectLeadframeType()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Leadframe_type;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public string LeadframeType
        {
            get => _leadFrameType;
            set

            {
                if (_leadFrameType == value)
                {
                    return;
                }

                _leadFrameType = value;
                OnPropertyChanged("LeadframeType");
            }
        }

        public List<string> LeadframeTypes
        {
            get => _leadframeTypes;
            set
            {
                // Compares references, so assigning a new list with the same contents still raises
                // a notification.
                if (_leadframeTypes == value)
                {
                    return;
                }
                _leadframeTypes = value;
                OnPropertyChanged("LeadframeTypes");
            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // A null or unset type is passed to the tester as it is.
            GetTester().SetSelectedLeadframe(LeadframeType);
        }

        public override string ToString()
        {
            return "Leadframe select leadframe type entry, leadframe type : " + LeadframeType;
        }
    }
}
