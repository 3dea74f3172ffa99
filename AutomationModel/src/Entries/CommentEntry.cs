/*
 * Runs an automation step with no machine action: Execute only posts the Comment text as the run
 * automation message, and ToString shows the same text.
 */
using System;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using System.Windows.Shapes;
using Shape = System.Windows.Shapes.Shape;
using WELRORA.SigmaInterfaces;
using static AutomationModel.Services.AutomationServices;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    [Serializable]
    public class CommentEntry : AutomationEntry
    {
        string _Comment;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public override string TypeName
        {
            get { return Resources.Comment; }
        }

        public string Comment
        {
            get { return _Comment; }
            set
            {
                // Change notification fires only on a real change.
                if (_Comment != value)
                {
                    _Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        public CommentEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Comment;
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // A null Comment formats as empty, giving "Automation comment: ''".
            SetRunAutomationMessage(string.Format("Automation comment: '{0}'", Comment));
        }

        public override string ToString()
        {
            return "Comment entry, comment: '" + Comment + "'";
        }
    }
}
