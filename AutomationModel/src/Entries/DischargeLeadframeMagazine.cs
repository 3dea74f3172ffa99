/*
 * Defines a step with no parameters that unloads the tester's magazine when run. Its type name is
 * a fixed string, and it marks itself as editable.
 */
using System;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    [Serializable]
    public class DischargeLeadframeMagazine : AutomationEntry
    {
        public DischargeLeadframeMagazine()
            : base()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => "Discharge magazine";

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        /// <summary>
        /// GetTester's result is cast to IRemotelyControllableBondTester, so a tester that lacks
        /// that interface throws InvalidCastException here.
        /// </summary>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ((IRemotelyControllableBondTester)GetTester()).UnloadMagazine();
        }

        public override string ToString()
        {
            return "Discharge leadframe magazine entry";
        }
    }
}
