/*
 * Defines a step with no parameters that tells the tester to load a magazine when run. Its type
 * name is a fixed string, and it marks itself as editable.
 */
using System;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class FeedLeadframeMagazine : AutomationEntry
    {
        public FeedLeadframeMagazine()
            : base()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => "Feed magazine";

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // None of the arguments are used; the step depends only on GetTester returning a
            // tester.
            GetTester().LoadMagazine();
        }

        public override string ToString()
        {
            return "Feed leadframe magazine entry";
        }
    }
}
