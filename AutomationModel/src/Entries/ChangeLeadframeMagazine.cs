/*
 * Defines a step with no parameters that asks the tester from GetTester to change its magazine
 * when run. It takes its type name from resources and marks itself as editable.
 */
using System;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ChangeLeadframeMagazine : AutomationEntry
    {
        public ChangeLeadframeMagazine()
            : base()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Change_Magazine;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The entry index and both flags are ignored; the tester call is the step's only
            // effect.
            GetTester().ChangeMagazine();
        }

        public override string ToString()
        {
            return "Change leadframe magazine entry, no parameters available";
        }
    }
}
