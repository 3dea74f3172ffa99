using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Helper functions for indexedautomations and -entries, as it became confusing to have these methods inside the indexed classes.
    /// </summary>
    public static class IndexedAutomationHelpers
    {
        #region Internal Methods

        /// <summary>
        /// Climbs parents until an IndexedAutomation is met; unlike the next method the entry
        /// itself is not tested. Throws if indexedentry is null.
        /// </summary>
        internal static IndexedAutomation GetIndexedAutomationParent(IndexedAutomationEntry indexedentry)
        {
            if (indexedentry.Parent != null)
            {
                if (indexedentry.Parent is IndexedAutomation indexedautomationparent)
                {
                    return indexedautomationparent;
                }
                return GetIndexedAutomationParent(indexedentry.Parent);
            }
            return null;
        }

        /// <summary>
        /// Returns the entry itself when it is an IndexedAutomation, otherwise the nearest
        /// IndexedAutomation ancestor, or null.
        /// </summary>
        internal static IndexedAutomation FindIndexedAutomationFromIndexedAutomationentry(IndexedAutomationEntry indexedentry)
        {
            if (indexedentry != null)
            {
                if (indexedentry is IndexedAutomation indexedautomation)
                {
                    return indexedautomation;
                }

                return FindIndexedAutomationFromIndexedAutomationentry(indexedentry.Parent);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search comparing items by reference; direct children are checked before
        /// descending, so a shallower match wins over a deeper one.
        /// </summary>
        private static IndexedAutomationEntry GetIndexedAutomationEntryFromIndexedAutomationContainer(AutomationEntry entry, IndexedAutomationEntryContainer indexedcontainer)
        {
            if (entry != null && indexedcontainer != null)
            {
                if (indexedcontainer.ContainerItems?.Count > 0)
                {
                    // find indexedcontainer with entry
                    var indexedentry = indexedcontainer.ContainerItems.FirstOrDefault(i => i.Item == entry);
                    if (indexedentry != null)
                    {
                        return indexedentry;
                    }

                    // Recursive call as entry is inside container!
                    var containerswithautomentrys = indexedcontainer.ContainerItems.OfType<IndexedAutomationEntryContainer>();
                    if (containerswithautomentrys != null && containerswithautomentrys.Count() > 0)
                    {
                        foreach (var containerwithautomentry in containerswithautomentrys)
                        {
                            indexedentry = GetIndexedAutomationEntryFromIndexedAutomationContainer(entry, containerwithautomentry);
                            if (indexedentry != null)
                            {
                                return indexedentry;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recursive search to find the first indexed entry that holds the entry
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="indexedautomation"></param>
        /// <returns></returns>
        internal static IndexedAutomationEntry GetFirstIndexedAutomationEntryFromEntry(AutomationEntry entry, IndexedAutomation indexedautomation)
        {
            return GetIndexedAutomationEntryFromIndexedAutomationContainer(entry, indexedautomation);
        }

        
        /// <summary>
        /// Int32.MaxValue stands for "no index at this level", both for a null list and for a level
        /// past the end, e.g. index {2,5} with level 3 gives Int32.MaxValue.
        /// </summary>
        internal static int GetCurrentIndexForLevel(List<int> index, int level)
        {
            if (index == null)
            {
                return Int32.MaxValue;
            }
            if (index.Count > level)
            {
                return index[level];
            }
            else
            {
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Can return null when the item is a matrix element but no sibling of its parent holds its
        /// matrix.
        /// </summary>
        internal static IndexedAutomationEntryContainer GetValidContainer(IndexedAutomationEntryContainer currentcontainer)
        {
            // correct if indexedcontainer.Item is matrixelement as indxecontainer! Use parent container instead
            if (currentcontainer.Item is MatrixElementEntry matrixelemententry)
            {
                var matrixcontainer = matrixelemententry.Matrix;
                if (matrixcontainer != null)
                {
                    // get parent of indexed container
                    var parentindexedcontainer = currentcontainer.Parent;
                    if (parentindexedcontainer != null)
                    {
                        // container items of indexed container
                        var containeritems = parentindexedcontainer.ContainerItems;
                        if (containeritems != null && containeritems.Count > 0)
                        {
                            // find indexedcontainer with matchting matrix
                            return containeritems.FirstOrDefault(i => i.Item == matrixcontainer) as IndexedAutomationEntryContainer;
                        }
                    }
                }
            }
            return currentcontainer;
        }

        /// <summary>
        /// Recusive endless search through the automations container tree to find matrices.
        /// The key is the level index, the value is the IndexedAutomationEntry. The key is filled starting with 0.
        /// </summary>
        /// <param name="indexedcontainer"></param>
        /// <param name="indexedmatrixdictionary"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        internal static Dictionary<int, IndexedAutomationEntry> MatricesFromIndexedAutomationContainer(IndexedAutomationEntryContainer indexedcontainer, Dictionary<int, IndexedAutomationEntry> indexedmatrixdictionary, int level, int selectionMode)
        {
            if (indexedcontainer == null)
            {
                return null;
            }

            // Check if container contains a matrixelement
            var indexedmatrixelemententry = indexedcontainer.ContainerItems?.FirstOrDefault(c => c.Item is MatrixElementEntry);
            if (indexedmatrixelemententry != null)
            {
                var matrixelemententry = indexedmatrixelemententry.Item is MatrixElementEntry;
                if (matrixelemententry)
                {
                    var matrixelementlevel = indexedcontainer.ContainerItems?.FirstOrDefault(c => c.Item is MatrixEntry m && m.Name == (indexedmatrixelemententry.Item as MatrixElementEntry).Name);
                    if (matrixelementlevel != null && matrixelementlevel is IndexedAutomationEntryContainer indexedcontainermatrix)
                    {
                        var me = indexedmatrixelemententry.Item as MatrixElementEntry;
                        if ((me.Row == selectionMode || me.Column == selectionMode) && !indexedmatrixdictionary.ContainsKey(level + 1))
                        {
                            indexedmatrixdictionary.Add(level + 1, indexedmatrixelemententry);
                        }
                        indexedmatrixdictionary = MatricesFromIndexedAutomationContainer(indexedcontainermatrix, indexedmatrixdictionary, level + 1, selectionMode);
                    }
                }
            }
            else
            {
                // search in container containers for matrices that are not finished with the loop jet through used matrices
                var containeritemscontainers = indexedcontainer.ContainerItems?.Where(c => !(c is IHaveOffset) && c is IndexedAutomationEntryContainer);
                if (containeritemscontainers != null)
                {
                    foreach (var item in containeritemscontainers)
                    {
                        if (item is IndexedAutomationEntryContainer indexedcontainermatrix)
                        {
                            indexedmatrixdictionary = MatricesFromIndexedAutomationContainer(indexedcontainermatrix, indexedmatrixdictionary, level + 1, selectionMode);
                        }
                    }
                }
            }
            return indexedmatrixdictionary;
        }
                
        /// <summary>
        /// Recusive endless search through the automations container tree to find matrices.
        /// The key is the level index, the value is the IndexedAutomationEntry. The key is filled starting with 0.
        /// </summary>
        /// <param name="indexedautomation"></param>
        /// <param name="selectionMode"></param>
        /// <returns></returns>
        internal static Dictionary<int, IndexedAutomationEntry> MatricesFromIndexedAutomation(IndexedAutomation indexedautomation, int selectionMode)
        {
            if (indexedautomation is IndexedAutomationEntryContainer indexedentrycontainer)
            {
                IndexedAutomationEntryContainer currentcontainer = indexedentrycontainer;
                return MatricesFromIndexedAutomationContainer(currentcontainer, new Dictionary<int, IndexedAutomationEntry>(), 0, selectionMode);
            }
            return null;
        }

        #endregion Internal Methods
    }
}
