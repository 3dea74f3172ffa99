using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using System;
using WELRORA.CondorSigma;
using AutomationModel.Models;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Helper functions for finding fiducials, their entries in the automation and clearing the position list.
    /// They have been separeted from the automation class to reduce the class size.
    /// </summary>
    public static class FindFiducialHelpers
    {
        #region Internal Methods

        /// <summary>
        /// Walks the whole subtree below the given container and resets FiducialOK; a null
        /// container is a no-op. With no name every container is reset, with a name only containers
        /// whose item is a UseFiducialEntry of exactly that name.
        /// </summary>
        internal static void ClearFiducialOKForAllContainers(IndexedAutomationEntryContainer indexedcontainer, string fiducialname = null)
        {
            if (indexedcontainer != null)
            {
                // if no special fiducial is given, all fiducial ok state should be set to false
                if (fiducialname == null)
                {
                    indexedcontainer.FiducialOK = false;
                }
                else
                {
                    // only use those conatiners that contain a special fiducial true
                    if (indexedcontainer.Item is UseFiducialEntry usedfiducial && usedfiducial.Name == fiducialname)
                    {
                        indexedcontainer.FiducialOK = false;
                    }
                }
                // get the containeritems
                var containeritems = indexedcontainer.ContainerItems?.OfType<IndexedAutomationEntryContainer>();
                // Recursion goes only into children that are themselves indexed containers; plain
                // entries carry no FiducialOK state.
                if (containeritems != null && containeritems.Count() > 0)
                {
                    foreach (var item in containeritems)
                    {
                        ClearFiducialOKForAllContainers(item, fiducialname);
                    }
                }
            }
        }

        
        //Used for rewritten Multi Found Fiducial Offset. Added parameter stage position to differenciate between Calibration Stage and Program Stage.
        internal static List<BaseXYZVector> GetToolToCameraOffsetForAutomation(IndexedAutomationEntryContainer indexedautomationcontainer, StagePosition stageposition, List<BaseXYZVector> offsets)
        {
            if (indexedautomationcontainer != null)
            {
                // search entries for setfiducial entry with manual offset
                var setfiducialwithtoolcameraoffsetmanually = indexedautomationcontainer.ContainerItems?.Where(c => c.Item is SetFiducialEntry setfiducialentry && setfiducialentry.FiducialCameraPosition == stageposition).ToList();
                if (setfiducialwithtoolcameraoffsetmanually != null && setfiducialwithtoolcameraoffsetmanually.Count > 0)
                {
                    foreach (var item in setfiducialwithtoolcameraoffsetmanually)
                    {
                        if (item.Item is SetFiducialEntry setfiducialentry && setfiducialentry.ProgrammedToolToCameraOffset != null)
                        {
                            offsets.Add(setfiducialentry.ProgrammedToolToCameraOffset);
                        }
                    }
                }

                // search for containers in container
                var containeritems = indexedautomationcontainer.ContainerItems?.Where(c => c is IndexedAutomationEntryContainer).ToList();
                if (containeritems != null && containeritems.Count > 0)
                {
                    foreach (var item in containeritems)
                    {
                        var container = item as IndexedAutomationEntryContainer;
                        if (container != null)
                        {
                            // The recursive call returns a new copy, so later siblings append to
                            // that copy rather than the caller's original list.
                            offsets = GetToolToCameraOffsetForAutomation(container, stageposition, offsets);
                        }
                    }
                }
            }
            // Collects every ProgrammedToolToCameraOffset from SetFiducialEntry items whose camera
            // position equals the given stage position, depth first, appending into the passed
            // list. The same list instance is shared by all recursive calls, so the copy returned
            // here is taken only after the subtree has been added to it.
            return new List<BaseXYZVector>(offsets);
        }

        /// <summary>
        /// Sets FiducialOK on every container in the subtree from the stored position of the
        /// nearest SetFiducialEntry found for it; containers for which no SetFiducialEntry is found
        /// keep their current value.
        /// </summary>
        internal static void UpdateFiducialOKForAllContainers(IndexedAutomationEntryContainer indexedcontainer)
        {
            if (indexedcontainer != null)
            {
                // get indexedentry with fiducial
                var indexedentrywithfiducial = FindIndexedEntryWithFiducialFromIndexedContainer(indexedcontainer, false);
                if (indexedentrywithfiducial != null)
                {
                    // check the fiducial OK state for the indexedcontainer with the fiducial
                    if (indexedentrywithfiducial.Item is SetFiducialEntry setfiducialentry)
                    {
                        // A missing position for the fiducial name counts as not OK rather than
                        // leaving the old state in place.
                        var fiducialposition = ((AutomationEntry)setfiducialentry).GetFiducialPosition(setfiducialentry.Name);
                        if (fiducialposition == null)
                        {
                            indexedcontainer.FiducialOK = false;
                        }
                        else
                        {
                            indexedcontainer.FiducialOK = fiducialposition.FiducialOk;
                        }
                    }
                }
                // get the containeritems
                var containeritems = indexedcontainer.ContainerItems?.OfType<IndexedAutomationEntryContainer>();
                if (containeritems != null && containeritems.Count() > 0)
                {
                    foreach (var item in containeritems)
                    {
                        UpdateFiducialOKForAllContainers(item);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the upward search at the entry's parent, so the entry itself is never checked;
        /// returns null for a null entry or a root entry.
        /// </summary>
        internal static IndexedAutomationEntry FindIndexedEntryWithFiducialFromIndexedEntry(IndexedAutomationEntry indexedentry, bool rotationalfiducialsonly = false)
        {
            if (indexedentry != null)
            {
                if (indexedentry.Parent != null)
                {
                    return FindIndexedEntryWithFiducialFromIndexedContainer(indexedentry.Parent, rotationalfiducialsonly);
                }
            }
            return null;
        }

        //Used for rewritten Multi Found Fiducial Offset.
        internal static List<SetFiducialEntry> FindFiducialEntriesForBranche(AutomationEntry automationentry, List<SetFiducialEntry> fiducialentriesfound)
        {
            if (automationentry is AutomationEntryContainer containerentry)
            {
                if (containerentry != null)
                {
                    if (containerentry.FiducialEntries != null && containerentry.FiducialEntries.Count > 0)
                    {
                        fiducialentriesfound.AddRange(containerentry.FiducialEntries);
                    }

                    var parent = containerentry.GetParent();
                    if (parent != null)
                    {
                        FindFiducialEntriesForBranche(parent, fiducialentriesfound);
                    }
                }
            }
            else if (automationentry != null)
            {
                var parent = automationentry.GetParent();
                if (parent != null)
                {
                    FindFiducialEntriesForBranche(parent, fiducialentriesfound);
                }
            }

            return fiducialentriesfound;
        }

        /// <summary>
        /// Resolves the fiducial for an entry that is a UseFiducialEntry or whose direct parent is
        /// one; only one level up is checked, otherwise null.
        /// </summary>
        internal static SetFiducialEntry SetFiducialForEntry(AutomationEntry automationentry)
        {
            if (automationentry != null)
            {
                if (automationentry is UseFiducialEntry usefiducialentry)
                {
                    return usefiducialentry.GetFiducial(usefiducialentry.Name);
                }
                var parent = automationentry.GetParent();
                if (parent != null)
                {
                    if (parent is UseFiducialEntry useparentfiducialentry)
                    {
                        return useparentfiducialentry.GetFiducial(useparentfiducialentry.Name);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the fiducial position from the specified container.
        /// </summary>
        /// <param name="entrycontainer"></param>
        /// <param name="fiducialname"></param>
        internal static void UpdateFiducialPositionsAfterDelete(AutomationEntryContainer entrycontainer, string fiducialname = null)
        {
            if (entrycontainer != null)
            {
                if (fiducialname == null)
                {
                    // clear all fiducial positions
                    entrycontainer.FiducialPositions?.Clear();
                    return;
                }
                var fiducialpositions = entrycontainer?.FiducialPositions;
                if (fiducialpositions != null && fiducialpositions.Count > 0)
                {
                    // Keys are gathered first and removed afterwards because removing from the
                    // dictionary while enumerating it would throw.
                    List<string> keystoremove = new List<string>();
                    // find key for fiducialname
                    foreach (var item in fiducialpositions)
                    {
                        // Keys are the name plus the cell postfix, which is empty or starts with "o:".
                        if (item.Key == fiducialname || item.Key.StartsWith(fiducialname + "o:", StringComparison.Ordinal))
                        {
                            keystoremove.Add(item.Key);
                        }
                    }
                    // remove fiducial position for fiducialname
                    if (keystoremove.Count > 0)
                    {
                        foreach (var keycode in keystoremove)
                        {
                            entrycontainer.FiducialPositions.Remove(keycode);
                        }
                    }
                }
            }
        }

        #endregion Internal Methods

        #region Private Method

        /// <summary>
        /// Starting from an indexedcontainer endlessly recursive down do all trees of the automation and find the
        /// indexedentry with the fiducialname. If the argument rotationalfiducialsonly is true then the indexedentry needs to be an rotational fidcuial.
        /// </summary>
        /// <param name="indexedcontainer"></param>
        /// <returns></returns>
        private static IndexedAutomationEntry FindIndexedEntryWithFiducialFromIndexedContainer(IndexedAutomationEntryContainer indexedcontainer, bool rotationalfiducialsonly)
        {
            IndexedAutomationEntry indexedentry = null;
            if (indexedcontainer != null)
            {
                // check if indexedcontaineritem is usefiducial with fiducial name
                var containeritem = indexedcontainer.Item;
                if (containeritem is UseFiducialEntry usefiducialentry)
                {
                    // if the usefiducial has the name, get the first ocurance of fiducial entry with the name
                    var parentcontainer = indexedcontainer.Parent;
                    if (parentcontainer != null)
                    {
                        // only select rototional fiducials
                        if (rotationalfiducialsonly)
                        {
                            indexedentry = parentcontainer.ContainerItems.FirstOrDefault(i => i.Item is SetFiducialEntry sfe && sfe.Name == usefiducialentry.Name && sfe.EnableRotationalCorrection);
                        }
                        else
                        {
                            indexedentry = parentcontainer.ContainerItems.FirstOrDefault(i => i.Item is SetFiducialEntry sfe && sfe.Name == usefiducialentry.Name);
                        }
                    }
                }
                // if indexedautomation entry is not valid, search in parent container
                if (indexedentry == null)
                {
                    indexedentry = FindIndexedEntryWithFiducialFromIndexedContainer(indexedcontainer.Parent, rotationalfiducialsonly);
                }
            }
            return indexedentry;
        }

        #endregion Private Method

    }
}
