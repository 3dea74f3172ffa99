/*
 * Unloads the leadframe. In runs with remote host parameters, a strip map, when present, decides
 * whether this step unloads at all and whether the finished strip is reported to the host.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeUnloadEntry : AutomationEntry
    {
        public LeadframeUnloadEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.UnloadLeadframe;
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Unload_leadframe;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight, bool error)
        {
            Utils45.LogFunctionCall(this, nameof(Execute));

            RunSettings automationSettings = GetActiveRunSettings();
            ITester tester = GetTester();

            var cancellationToken = automationSettings.CancellationToken;

            // Without remote host parameters, or without a strip map, the leadframe is always
            // unloaded. With a strip map, it is unloaded only when the next repeat number needs
            // it; otherwise this step does nothing.
            if (automationSettings?.RemoteHostParameters != null)
            {
                var stripmapToAutomation = automationSettings.StripmapToAutomation;
                if (stripmapToAutomation == null)
                {
                    tester.UnloadLeadFrame(cancellationToken);
                }
                else if (stripmapToAutomation.DoesNextRepeatNrRequireUnload())
                {
                    tester.UnloadLeadFrame(cancellationToken);

                    var stripmapData = stripmapToAutomation.StripmapDataForSlotNr();

                    // Reporting needs both the strip map's request and data for the slot, and it
                    // happens only after the unload.
                    if (stripmapToAutomation.StripmapNeedsToBeReportedToHost() && stripmapData != null)
                    {
                        tester.ReportStripProcessingComplete(stripmapData);
                    }
                }
            }
            else
            {
                tester.UnloadLeadFrame(cancellationToken);
            }
        }

        public override string ToString()
        {
            return "Leadframe unload entry, no parameters";
        }
    }
}
