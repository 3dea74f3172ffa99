/*
 * Decides whether an indexed entry whose item has an enabled position is preceded by a detect
 * surface entry with no Z height. It scans backward from the entry's slot toward index 0 at its
 * own nesting level, stopping at an entry whose position status ends the search. If nothing is
 * found inside a pattern container, the search moves to the parent level. It continues up to the
 * automation's top level. The public method picks the starting scan from the entry's parent, and
 * the two private methods call into each other as they climb.
 */
using AutomationModel.Entries;
using System;
using System.Linq;
using WELRORA.CondorSigma;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Fetch helper methods related to detect surface in an automation. 
    /// </summary>
    /// <remarks>
    /// New selected detect surface must be recognized by all the below entries.
    /// </remarks>    
    public static class DetectSurfaceHelpers
    {
        /// <summary>
        /// Validates the given indexed entry has detect surface shifted after its declaration.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        /// <returns></returns>
        public static bool LocateDetectSurfaceBeforeIndexedEntry(IndexedAutomationEntry indexedentry)
        {
            // Null entries, items without a position, and entries with a disabled position all
            // yield false.
            if (indexedentry != null)
            {
                if (indexedentry.Item is IAutomationEntryWithPosition positionentry)
                {
                    //validate detect surface only for position enabled entries
                    positionentry.GetPosition(out Position currentposition, out bool originalenablestatus);
                    if (originalenablestatus)
                    {
                        // A direct child of the automation is scanned at level 0; children of a
                        // pattern entry or pattern reference start at their container's level.
                        if (indexedentry.Parent is IndexedAutomation indexedautomation)
                        {
                            return LocateDetectSurfaceBeforeIndexedEntryInAutomation(indexedentry, indexedautomation);
                        }
                        else if (indexedentry.Parent.Item is PatternEntry || indexedentry.Parent.Item is PatternReference)
                        {
                            return LocateDetectSurfaceBeforeIndexedEntryInContainer(indexedentry, indexedentry.Parent);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Locates the detect surface before indexed entry on the outermost level of the automation.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        /// <param name="indexedautomation">The indexedautomation.</param>
        /// <returns></returns>
        private static bool LocateDetectSurfaceBeforeIndexedEntryInAutomation(IndexedAutomationEntry indexedentry,
            IndexedAutomation indexedautomation)
        {
            // The flag becomes true only when a detect surface without Z height is met before the
            // scan is stopped.
            bool validationflag = false;
            if (indexedautomation.ContainerItems != null && indexedautomation.ContainerItems.Count > 0)
            {
                //get upper limit i.e. index of the indexed entry, excluding pattern scan
                int upperlimit = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), 0);
                // An index beyond the item count skips the scan, so the result stays false.
                if (upperlimit < indexedautomation.ContainerItems.Count)
                {
                    // The scan runs backward, so the nearest preceding entry is examined first.
                    for (int i = upperlimit; i >= 0; i--)
                    {
                        IndexedAutomationEntry item = indexedautomation.ContainerItems[i];
                        if (item != null)
                        {
                            if (item.Item is IAutomationEntryWithPosition positionentryitem)
                            {
                                positionentryitem.GetPosition(out Position position, out bool status);
                                // At this level a position entry whose status is false ends the
                                // search with no result.
                                if (!status)
                                {
                                    break;
                                }
                            }
                            else 
                            {
                                // Entries sharing the searched entry's Index are skipped.
                                if (item.Index != indexedentry.Index)
                                {
                                    if (item.Item is DetectSurfaceEntry detectsurface)
                                    {
                                        detectsurface.GetDetectSurfaceZHeight(out double? zheight);
                                        // Only a detect surface whose Z height has no value counts
                                        // as found.
                                        if (!zheight.HasValue)
                                        {
                                            validationflag = true;
                                        }
                                    }
                                }
                            }
                            if (validationflag)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return validationflag;
        }

        /// <summary>
        /// Locates the detect surface before indexed entry up to outermost level from all previously declared indexed entries in containers.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        /// <param name="indexedcontainer">The indexedcontainer.</param>
        /// <returns></returns>
        private static bool LocateDetectSurfaceBeforeIndexedEntryInContainer(IndexedAutomationEntry indexedentry,
            IndexedAutomationEntryContainer indexedcontainer)
        {
            int lowerlimit = 0;
            bool validationflag = false;
            if (indexedentry != null && indexedcontainer != null)
            {
                // The level is taken from the container's index length: an index of two components
                // gives level 1.
                lowerlimit = indexedcontainer.GetIndex().Count - 1;
                if (indexedcontainer.ContainerItems != null && indexedcontainer.ContainerItems.Count > 0)
                {
                    //get upper limit i.e. index of the indexed entry, excluding pattern scan
                    int upperlimit = IndexedAutomationHelpers.GetCurrentIndexForLevel(indexedentry.GetIndex(), lowerlimit);
                    if (upperlimit < indexedcontainer.ContainerItems.Count)
                    {
                        for (int i = upperlimit; i >= 0; i--)
                        {
                            IndexedAutomationEntry item = indexedcontainer.ContainerItems[i];
                            if (item != null)
                            {
                                if (item.Item is IAutomationEntryWithPosition positionentryitem)
                                {
                                    positionentryitem.GetPosition(out Position position, out bool status);
                                    // Here the stopping rule is the reverse of the top-level scan:
                                    // an enabled position ends the search at this level.
                                    if (status)
                                    {
                                        //base position was indeed set, detect surface will be ignored
                                        break;
                                    }
                                }
                                else
                                {
                                    if (item.Index != indexedentry.Index)
                                    {
                                        if (item.Item is DetectSurfaceEntry detectsurface)
                                        {
                                            detectsurface.GetDetectSurfaceZHeight(out double? zheight);
                                            if (!zheight.HasValue)
                                            {
                                                validationflag = true;
                                            }
                                        }
                                    }
                                }
                                if (validationflag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // With nothing found at this level the search climbs: the automation gets the
                // top-level scan, and any other container passes its parent to this method.
                if (!validationflag)
                {
                    if (indexedcontainer is IndexedAutomation indexedautomation)
                    {
                        validationflag = LocateDetectSurfaceBeforeIndexedEntryInAutomation(indexedentry, indexedautomation);
                    }
                    else
                    {
                        // When there is no parent, the null check above makes this call return
                        // false.
                        validationflag = LocateDetectSurfaceBeforeIndexedEntryInContainer(indexedentry, indexedcontainer.Parent);
                    }
                }
            }
            return validationflag;
        }
    }
}
