using System.Collections.Generic;
using System.Linq;
using AutomationModel.Entries;
using WELRORA.CondorSigma;

namespace AutomationModel.Services
{
    /// <summary>
    /// Prepares a loaded automation for export or import: clears what the runs on this machine
    /// left behind and can replace the single leadframe-load step by the set/use leadframe pair.
    /// </summary>
    public static class ImportExportServices
    {
        /// <summary>
        /// Gives the automation an empty run storage (run number, measurement counts, matrix and
        /// random selections), keeping only the monitor choices. The run settings get the same
        /// storage.
        /// </summary>
        public static void ResetRunStorage(Automation automation)
        {
            if (automation == null)
            {
                return;
            }
            RunStorage old = automation.RunAutomationStorage;
            automation.RunAutomationStorage = new RunStorage
            {
                ShowFiducialMonitor = old?.ShowFiducialMonitor ?? true,
                ShowTestImageProcessingMonitor = old?.ShowTestImageProcessingMonitor ?? true
            };
            if (automation.ActiveRunSettings != null)
            {
                automation.ActiveRunSettings.RunAutomationStorage = automation.RunAutomationStorage;
            }
        }

        /// <summary>
        /// In every container that holds exactly one leadframe-load entry (local or remote), that
        /// entry becomes a UseLeadframeEntry with its slot (remote: set remotely) followed by a
        /// SetLeadframeEntry with its start position, holding the entries that came after it up to
        /// the next leadframe unload. A container with several load entries is left as it is,
        /// because a SetLeadframeEntry loads the slots of all UseLeadframeEntries beside it.
        /// </summary>
        public static void ConvertAnyLeadframeLoadEntryToSetUseLeadframeEntries(Automation automation)
        {
            if (automation == null)
            {
                return;
            }
            var containers = new List<AutomationEntryContainer> { automation };
            containers.AddRange(automation.GetEntriesOfType<AutomationEntryContainer>());
            foreach (AutomationEntryContainer container in containers.Distinct())
            {
                ConvertContainer(container);
            }
            automation.UpdateParents();
            automation.LoadContainerLists();
        }

        private static void ConvertContainer(AutomationEntryContainer container)
        {
            List<AutomationEntry> entries = container.AutomationEntries;
            var loads = entries.Where(e => e is LeadframeLoadEntry || e is LeadframeLoadRemoteEntry).ToList();
            if (loads.Count != 1)
            {
                return;
            }

            AutomationEntry load = loads[0];
            var useEntry = new UseLeadframeEntry { IsDisabled = load.IsDisabled };
            var setEntry = new SetLeadframeEntry { IsDisabled = load.IsDisabled };
            if (load is LeadframeLoadEntry local)
            {
                useEntry.SlotNr = local.SlotNr;
                setEntry.LeadframeStartPosition = local.LeadframeStartPosition;
            }
            else
            {
                useEntry.SlotNr = UseLeadframeEntry.cSlotNrRemotelyControlled;
                setEntry.LeadframeStartPosition = ((LeadframeLoadRemoteEntry)load).LeadframeStartPosition;
            }

            int index = entries.IndexOf(load);
            int end = entries.FindIndex(index + 1, e => e is LeadframeUnloadEntry);
            int count = (end < 0 ? entries.Count : end) - index - 1;
            setEntry.AutomationEntries.AddRange(entries.GetRange(index + 1, count));
            entries.RemoveRange(index, count + 1);
            entries.InsertRange(index, new AutomationEntry[] { useEntry, setEntry });
        }
    }
}
