/*
 * Parameterless automation entry that, when executed, tells the tester to clear its lower limit.
 * The constructor tags it with the ClearLowerLimit command type, and it reports support for action
 * editing.
 */
using System;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ClearLowerLimitEntry : AutomationEntry
    {
        public ClearLowerLimitEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ClearLowerLimit;
        }

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName => Resources.Clear_lower_limit;

        /// <summary>
        /// The indexed entry and both flags are ignored; the call goes straight to the object
        /// returned by GetTester().
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {          
            GetTester().ClearLowerLimit();
        }

        public override string ToString()
        {
            return "Clear lower limit entry, no parameters required";
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction => true;
    }
}
