/*
 * Keeps the absolute start and end points of indexed automation entries current, scaling computed
 * positions by 1000000 before storing them as BaseXYVector values. A container's box comes either
 * from its computed move plus the item's maximum offset, or from its computed move widened by the
 * stored points of its children. Plain entries take their points from their item or from the
 * computed move. After recalculating a container, the helpers walk up through every ancestor, so
 * parent boxes follow child changes. Entry points are a full pass after load and a targeted pass
 * for entries wrapping a given AutomationEntry.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Helpers for calculation of indexed entries upon a event triggered on automation entry.
    /// </summary>
    public static class CalculationHelpersForIndexedAutomation
    {
        /// <summary>
        /// Calculates the start and end position of a container item.
        /// </summary>
        /// <param name="indexedentry">The indexedentry.</param>
        public static void CalculateStartAndEndPositionForContainerItem(IndexedAutomationEntry indexedentry)
        {
            if (indexedentry == null)
            {
                return;
            }
            // The end point is cleared first so that any branch that computes none, including
            // items matching none of the three cases below, leaves it null; the start point is
            // left as it was in those cases.
            indexedentry.AbsoluteEndPoint = null;
            // This is tested before the item interfaces, so a container whose Item also has an end
            // point or a position still takes this branch.
            if (indexedentry is IndexedAutomationEntryContainer indexedcontainer)
            {
                Position computedMove = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedcontainer, false);
                // With an offset item the box spans the move and the move plus the maximum offset,
                // and the children are not consulted: move (1,2) with offset (3,-1) gives (4,1),
                // so start (1000000,1000000) and end (4000000,2000000).
                if (computedMove != null && indexedcontainer.Item is IHaveOffset hasoffsetitem)
                {
                    int offsetinmicrons = 1000000;
                    Position maxofffset = hasoffsetitem.GetMaxOffset();
                    Position compensatedMaxOffset = Position.Add(computedMove, maxofffset);
                    double computedMoveLeftX = computedMove.x < compensatedMaxOffset.x ? computedMove.x : compensatedMaxOffset.x;
                    double computedMoveLeftY = computedMove.y < compensatedMaxOffset.y ? computedMove.y : compensatedMaxOffset.y;
                    double computedMoveRightX = computedMove.x > compensatedMaxOffset.x ? computedMove.x : compensatedMaxOffset.x;
                    double computedMoveRightY = computedMove.y > compensatedMaxOffset.y ? computedMove.y : compensatedMaxOffset.y;

                    computedMoveLeftX *= offsetinmicrons;
                    computedMoveLeftY *= offsetinmicrons;

                    computedMoveRightX *= offsetinmicrons;
                    computedMoveRightY *= offsetinmicrons;

                    indexedcontainer.AbsoluteStartPoint = new BaseXYVector { x = computedMoveLeftX, y = computedMoveLeftY };
                    indexedcontainer.AbsoluteEndPoint = new BaseXYVector { x = computedMoveRightX, y = computedMoveRightY };
                }
                else { 

                    // These are deferred queries, so they are evaluated again by each Count, Min
                    // and Max below.
                    IEnumerable<IndexedAutomationEntry> startPointEnteredContainerItems = indexedcontainer.ContainerItems.Where(i => i.AbsoluteStartPoint != null);
                    IEnumerable<IndexedAutomationEntry> endPointEnteredContainerItems = indexedcontainer.ContainerItems.Where(i => i.AbsoluteEndPoint != null);

                    // When no move could be computed all four limits start as null and only the
                    // children can supply values.
                    double? start_x = computedMove?.x;
                    double? start_y = computedMove?.y;
                    double? end_x = computedMove?.x;
                    double? end_y = computedMove?.y;

                    // Children already store scaled points, so the move is scaled here to compare
                    // in the same units; a null limit stays null.
                    start_x *= 1000000;
                    start_y *= 1000000;
                    end_x *= 1000000;
                    end_y *= 1000000;

                    // The Count check matters because Min and Max throw on an empty sequence.
                    if (startPointEnteredContainerItems != null && startPointEnteredContainerItems.Count() > 0)
                    {
                        //calculate define limits from the startpoints
                        double minstartpointx = startPointEnteredContainerItems.Min(e => e.AbsoluteStartPoint.x);
                        double minstartpointy = startPointEnteredContainerItems.Min(e => e.AbsoluteStartPoint.y);

                        double maxstartpointx = startPointEnteredContainerItems.Max(e => e.AbsoluteStartPoint.x);
                        double maxstartpointy = startPointEnteredContainerItems.Max(e => e.AbsoluteStartPoint.y);

                        //update the limits

                        start_x = start_x < minstartpointx ? start_x : minstartpointx;
                        // Comparing a null limit yields false, so a child value replaces it;
                        // otherwise the smaller wins. Example: move x 2 gives 2000000, children
                        // start x 1500000 and 3000000, so start_x becomes 1500000 and end_x
                        // 3000000.
                        start_y = start_y < minstartpointy ? start_y : minstartpointy;

                        end_x = end_x > maxstartpointx ? end_x : maxstartpointx;
                        end_y = end_y > maxstartpointy ? end_y : maxstartpointy;
                    }

                    if (endPointEnteredContainerItems != null && endPointEnteredContainerItems.Count() > 0)
                    {
                        // End points widen the same box, so a child end point can lower the
                        // container start, and a child start point can raise its end.
                        double minendpointx = endPointEnteredContainerItems.Min(e => e.AbsoluteEndPoint.x);
                        double minendpointy = endPointEnteredContainerItems.Min(e => e.AbsoluteEndPoint.y);

                        double maxendpointx = endPointEnteredContainerItems.Max(e => e.AbsoluteEndPoint.x);
                        double maxendpointy = endPointEnteredContainerItems.Max(e => e.AbsoluteEndPoint.y);

                        //update the limits

                        start_x = start_x < minendpointx ? start_x : minendpointx;
                        start_y = start_y < minendpointy ? start_y : minendpointy;

                        end_x = end_x > maxendpointx ? end_x : maxendpointx;
                        end_y = end_y > maxendpointy ? end_y : maxendpointy;
                    }

                    // With no move and no child points, neither point is assigned, leaving the
                    // start point unchanged and the end point null.
                    if (start_x.HasValue && start_y.HasValue)
                    {
                        indexedcontainer.AbsoluteStartPoint = new BaseXYVector { x = Convert.ToDouble(start_x), y = Convert.ToDouble(start_y) };
                    }

                    if (end_x.HasValue && end_y.HasValue)
                    {
                        indexedcontainer.AbsoluteEndPoint = new BaseXYVector { x = Convert.ToDouble(end_x), y = Convert.ToDouble(end_y) };
                    }
                }
                // The parent's box depends on this container's new points, so ancestors are
                // recalculated up to the root.
                IndexedAutomationEntryContainer parentcontainer = indexedcontainer.Parent;
                if (parentcontainer != null)
                {
                    CascadeParentContainerUpdates(parentcontainer);
                }
            }
            else if (indexedentry.Item is IAutomationEntryWithEndPoint withendpointitem)
            {
                // Both positions come from the item itself; a null end position keeps the end
                // point null.
                Position startPosition = withendpointitem.CalculateStartPosition(indexedentry, false);
                Position endPosition = withendpointitem.CalculateEndPosition(indexedentry, false);

                indexedentry.AbsoluteStartPoint = new BaseXYVector { x = startPosition.x * 1000000, y = startPosition.y * 1000000 };
                if (endPosition != null)
                {
                    indexedentry.AbsoluteEndPoint = new BaseXYVector { x = endPosition.x * 1000000, y = endPosition.y * 1000000 };
                }
            }
            else if (indexedentry.Item is IAutomationEntryWithPosition)
            {
                // Position-only entries get just a start point; the end point stays null.
                Position computedMove = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
                if (computedMove != null)
                {
                    indexedentry.AbsoluteStartPoint = new BaseXYVector { x = computedMove.x * 1000000, y = computedMove.y * 1000000 };
                }
                indexedentry.AbsoluteEndPoint = null;
            }
        }

        /// <summary>
        /// Calculates the indexed entries for automation entry.
        /// </summary>
        /// <param name="indexedautomation">The indexedautomation.</param>
        /// <param name="entry">The entry.</param>
        public static void CalculateIndexedEntriesForAutomationEntry(IndexedAutomationEntryContainer indexedautomation, AutomationEntry entry)
        {
            if (indexedautomation == null || entry == null)
            {
                return;
            }
            // Only this level is matched directly; deeper levels are reached by the recursion into
            // child containers below.
            DispatchedObservableCollection<IndexedAutomationEntry> containeritems = indexedautomation.ContainerItems;
            if (containeritems != null && containeritems.Count > 0)
            {
                IEnumerable<IndexedAutomationEntry> existingEntries = containeritems.Where(i => i.Item.Equals(entry));
                if (existingEntries != null && existingEntries.Count() > 0)
                {
                    foreach(IndexedAutomationEntry updatableentry in existingEntries)
                    {
                        // The parent is recalculated as well, and since it is a container that
                        // call also walks up through its own ancestors.
                        CalculateStartAndEndPositionForContainerItem(updatableentry);
                        CalculateStartAndEndPositionForContainerItem(updatableentry.Parent);
                    }
                }
                // Recursion visits every nested container, so each occurrence of the entry
                // anywhere in the tree is updated.
                IEnumerable<IndexedAutomationEntryContainer> childContainers = containeritems.OfType<IndexedAutomationEntryContainer>();
                if (childContainers != null && childContainers.Count() > 0)
                {
                    foreach (IndexedAutomationEntryContainer child in childContainers)
                    {
                        CalculateIndexedEntriesForAutomationEntry(child, entry);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the indexed entry container after load.
        /// </summary>
        /// <param name="container">The container.</param>
        public static void CalculateIndexedEntryContainerAfterLoad(IndexedAutomationEntryContainer container)
        {
            if (container == null)
            {
                return;
            }
            DispatchedObservableCollection<IndexedAutomationEntry> containerItems = container.ContainerItems;
            // An empty container is skipped entirely, even when it is the automation itself.
            if (containerItems != null && containerItems.Count > 0)
            {
                foreach (IndexedAutomationEntry item in containerItems)
                {
                    // Nested containers are filled first and then recalculated, so their box is
                    // built from children whose points are already set.
                    if (item is IndexedAutomationEntryContainer resursivecontainer)
                    {
                        CalculateIndexedEntryContainerAfterLoad(resursivecontainer);
                        CalculateStartAndEndPositionForContainerItem(resursivecontainer);
                    }
                    else
                    {
                        CalculateStartAndEndPositionForContainerItem(item);
                    }
                }
                // Containers are otherwise recalculated by their parent's loop; the root has no
                // parent, so it is handled here once its items are done.
                if (container is IndexedAutomation automation)
                {
                    CalculateStartAndEndPositionForContainerItem(automation);
                }
            }
        }

        private static void CascadeParentContainerUpdates(IndexedAutomationEntryContainer container)
        {
            // Each level is recalculated in turn until a container with no parent is reached.
            if (container != null)
            {
                CalculateStartAndEndPositionForContainerItem(container);
                IndexedAutomationEntryContainer parent = container.Parent;
                if (parent != null)
                {
                    CascadeParentContainerUpdates(parent);
                }
            }
        }
    }
}
