/*
 * Mirrors a container entry of an automation as a node in an indexed tree. Each node wraps one
 * entry as Item and keeps one child node per entry of that container in ContainerItems, in the
 * same order. Changes to the wrapped container arrive through its CollectionChanged event, are
 * applied on the dispatcher as an incremental insert or remove or as a full reconcile, and are
 * then raised again to this node's listeners. Execution and the image-processing and picture-run
 * passes walk the same tree once per repeat of the wrapped IAmContainerReference, recursing into
 * child containers. Between children they pause on request and stop on cancellation.
 */
using AutomationModel.Helpers;
using AutomationModel.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Entries
{
    /// <summary>
    /// A tree node with children. Enumerating it yields ContainerItems, and it raises
    /// CollectionChanged when its child list changes, so it can serve directly as a tree source.
    /// </summary>
    public class IndexedAutomationEntryContainer : IndexedAutomationEntry, IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Child nodes, kept in the order of the wrapped container's AutomationEntries. A child's
        /// numeric index is expected to equal its position here, and Renumber restores this after
        /// inserts and removals.
        /// </summary>
        private DispatchedObservableCollection<IndexedAutomationEntry> _containerItems = new DispatchedObservableCollection<IndexedAutomationEntry>();
        public DispatchedObservableCollection<IndexedAutomationEntry> ContainerItems
        {
            get { return _containerItems; }

            set
            {
                // Null or an equal collection (by Equals) is ignored, so no PropertyChanged is
                // raised. The forwarding handler from the default constructor was attached to the
                // collection that existed then; a collection assigned here gets no such handler.
                if (value != null && !_containerItems.Equals(value))
                {
                    _containerItems = value;
                    OnPropertyChanged(nameof(ContainerItems));
                }
            }           
        }

        private DispatchedObservableCollection<IndexedAutomationEntry> _treeViewContainerItems = new DispatchedObservableCollection<IndexedAutomationEntry>();
        public DispatchedObservableCollection<IndexedAutomationEntry> TreeViewContainerItems
        {
            get {             
                    // For a MatrixElementEntry the tree view gets the separate
                    // _treeViewContainerItems list instead of the real children. For every other
                    // item the tree view and ContainerItems are the same collection.
                    if (Item is MatrixElementEntry)
                    {
                        return _treeViewContainerItems;
                    }
                      return  ContainerItems;               
            }            
        }

        /// <summary>
        /// Raised for each change of ContainerItems unless blockCollectionChangedEvent is set.
        /// After an incremental rebuild it is raised once with the wrapped item's original event
        /// arguments, with this node as sender.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// True only while RebuildAfterAdd or RebuildAfterRemove runs. The individual Insert and
        /// RemoveAt calls they make are then not forwarded, and the single original event is raised
        /// after the rebuild instead.
        /// </summary>
        private bool blockCollectionChangedEvent = false;
        /// <summary>
        /// Makes Dispose run its cleanup only once; later calls return at once.
        /// </summary>
        private bool _disposed = false;

        private Position _visualisationBoundsTopLeft = new Position();
        public Position VisualisationBoundsTopLeft
        {
            get { return _visualisationBoundsTopLeft; }
            set
            {
                // A null position is ignored, so both bounds are never null.
                if (value != null)
                {
                    _visualisationBoundsTopLeft = value;
                    // Any property change of the new position, such as moving one coordinate,
                    // calls OnVisualisationChanged. The handler on the previously assigned
                    // position is left in place.
                    value.PropertyChanged += (s, e) => { OnVisualisationChanged(); };
                    OnPropertyChanged(nameof(VisualisationBoundsTopLeft));
                    OnVisualisationChanged();
                }
            }
        }

        private Position _visualisationBoundsBottomRight = new Position();
        public Position VisualisationBoundsBottomRight
        {
            get { return _visualisationBoundsBottomRight; }
            set
            {
                if (value != null)
                {
                    _visualisationBoundsBottomRight = value;
                    value.PropertyChanged += (s, e) => { OnVisualisationChanged(); };
                    OnPropertyChanged(nameof(VisualisationBoundsBottomRight));
                    OnVisualisationChanged();
                }
            }
        }

        public IndexedAutomationEntryContainer():
            base()
        {
            // The field initializers create the positions without going through the setters.
            // Assigning through the properties here attaches the PropertyChanged handlers, so
            // coordinate edits are reported from the start.
            VisualisationBoundsTopLeft = new Position();
            VisualisationBoundsBottomRight = new Position();

            // Forwards every child list change as this node's CollectionChanged, unless a rebuild
            // has set the block flag.
            ContainerItems.CollectionChanged += (s, e) =>
            {
                if (!blockCollectionChangedEvent)
                {
                    CollectionChanged?.Invoke(this, e);
                }
            };
        }

        /// <summary>
        /// Creates a node for a container entry at position index and depth level. The argument is
        /// cast to AutomationEntry, so Item is null if it is not one. The node subscribes to the
        /// entry's changes before its own position is registered.
        /// </summary>
        public IndexedAutomationEntryContainer(int index, int level, IAmContainerReference item) :
            this()
        {
            this.Item = item as AutomationEntry;
            // triggers when a item in a Container is deleted in the automationtree
            if (Item is IAmContainerReference && !(item is MatrixElementEntry))
            {
                // The handler is attached only when the argument is both an AutomationEntry and an
                // IAmContainerReference and not a MatrixElementEntry. Matrix elements therefore
                // never rebuild from their own collection changes.
                item.CollectionChanged += (s, e) =>
                {
                    // The root IndexedAutomation always reconciles fully. RebuildIndexedAutomation
                    // does its own dispatching, and the root raises no extra CollectionChanged
                    // here.
                    if (this is IndexedAutomation)
                    {
                        RebuildIndexedAutomation();
                    }
                    else
                    {
                        // The rebuild touches the observable child list, so it runs through the
                        // dispatcher action rather than on the thread that raised the event.
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            try
                            {
                                // Add and Remove are handled incrementally from e.NewItems or
                                // e.OldItems with forwarding blocked. Any other action, such as
                                // Replace, Move or Reset, falls back to a full reconcile without
                                // blocking, so its individual child changes are forwarded as they
                                // happen.
                                if (e.Action == NotifyCollectionChangedAction.Add)
                                {
                                    blockCollectionChangedEvent = true;
                                    RebuildAfterAdd(e.NewItems);                                   
                                }
                                else if (e.Action == NotifyCollectionChangedAction.Remove)
                                {
                                    blockCollectionChangedEvent = true;
                                    RebuildAfterRemove(e.OldItems);
                                }
                                else
                                {
                                    RebuildIndexedAutomation();
                                }
                            }
                            finally
                            {
                                // Clearing the flag in finally keeps an exception in the rebuild
                                // from leaving forwarding switched off for good.
                                blockCollectionChangedEvent = false;
                            }
                            // The wrapped item's own event arguments are raised once here, after
                            // forwarding is enabled again, so listeners see one change per source
                            // change. This also happens for the full-rebuild branch.
                            CollectionChanged?.Invoke(this, e);
                        });
                    }
                };
            }
            // Registers this node's own position and depth through the base class after the
            // subscription is in place.
            SequentialAdd(index, level);
        }

        /// <summary>
        /// Inserts a node for each added entry at the position that entry has in the container's
        /// AutomationEntries. An entry that is itself a container gets its whole subtree built
        /// before it is inserted. The stopwatch is started and stopped, but its elapsed time is not
        /// read here.
        /// </summary>
        private void RebuildAfterAdd(IList newitems)
        {
            Stopwatch time = new Stopwatch();
            time.Start();
            var parentitem = Item as IAmContainerReference;
            if (parentitem != null)
            {
                // The depth of this node, taken as the length of its index path, becomes the level
                // of every new child. This node's index is passed to SetCurrent before any child
                // is constructed.
                List<int> parentindex = GetIndex();
                IndexedAutomationEntry.SetCurrent(parentindex);                
                int currentLevel = parentindex.Count;
                List<AutomationEntry> parententries = parentitem.GetContainer()?.AutomationEntries;
                // Holds the last valid child position before any insert of this call. For example,
                // with 3 children the value is 2. An insert at 1 shifts the old children 1 and 2,
                // so they are renumbered, while an insert at 3 appends and the new node was
                // already created with index 3.
                int maxindexitemscount = ContainerItems.Count - 1;
                foreach (var item in newitems)
                {
                    var entry = item as AutomationEntry;
                    if (entry != null)
                    {
                        var parententry = entry as IAmContainerReference;
                        if (parententry != null)
                        {
                            int indexPosition = parententries.IndexOf(entry);
                            // The new container node is wired to this node as Parent and fully
                            // built before insertion, so the tree never shows an empty
                            // sub-container.
                            IndexedAutomationEntryContainer inditemcontainer = new IndexedAutomationEntryContainer(indexPosition, currentLevel, parententry) { Parent = this };
                            inditemcontainer.RebuildIndexedAutomation();
                            ContainerItems.Insert(indexPosition, inditemcontainer);
                            if (indexPosition <= maxindexitemscount)
                            {
                                Renumber(indexPosition);
                            }
                            // The new child's start and end positions are computed first, then
                            // this container's, so this container's range can take in the new
                            // child.
                            CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(inditemcontainer);
                            CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                        }
                        else
                        {
                            int indexPosition = parententries.IndexOf(entry);
                            IndexedAutomationEntry inditem = new IndexedAutomationEntry(indexPosition, currentLevel, entry) { Parent = this };
                            ContainerItems.Insert(indexPosition, inditem);
                            if (indexPosition <= maxindexitemscount)
                            {
                                Renumber(indexPosition);
                            }
                            CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                        }
                    }
                }
            }
            time.Stop();
        }

        /// <summary>
        /// Removes the node of each removed entry. Nodes are matched by reference on Item, and
        /// following siblings are renumbered when the removed node was not the last one.
        /// </summary>
        private void RebuildAfterRemove(IList oldItems)
        {
            Stopwatch time = new Stopwatch();
            time.Start();
            var parentitem = Item as IAmContainerReference;
            if (parentitem != null)
            {
                List<int> parentindex = GetIndex();
                IndexedAutomationEntry.SetCurrent(parentindex);                
                int currentLevel = parentindex.Count;
                List<AutomationEntry> parententries = parentitem.GetContainer()?.AutomationEntries;
                // Holds the last valid position before removal. For example, with 4 children
                // (value 3), removing position 1 renumbers the remaining positions 1 and 2, while
                // removing position 3 needs no renumbering.
                int maxindexitemscount = ContainerItems.Count - 1;
                foreach (var item in oldItems)
                {
                    var entry = item as AutomationEntry;
                    if (entry != null)
                    {
                        // The using block disposes the removed node and its subtree once it has
                        // left the list. If no node wraps the entry, FirstOrDefault gives null,
                        // nothing is removed, and the using statement skips disposal of a null
                        // reference.
                        using (var inditemelement = ContainerItems.FirstOrDefault(c => c.Item == entry))
                        {
                            if (inditemelement != null)
                            {
                                int indexPosition = ContainerItems.IndexOf(inditemelement);
                                if (indexPosition > -1)
                                {
                                    // Pattern Reference
                                    if (entry is IAmContainerReference)
                                    {
                                        ContainerItems.RemoveAt(indexPosition);
                                        if (indexPosition < maxindexitemscount)
                                        {
                                            Renumber(indexPosition);
                                        }
                                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                                    }
                                    else
                                    {
                                        ContainerItems.RemoveAt(indexPosition);
                                        if (indexPosition < maxindexitemscount)
                                        {
                                            Renumber(indexPosition);
                                        }
                                        CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            time.Stop();
        }

        // needed for TreeView
        // renumbers the items after an item is added beyond or insert an item in the begining or middle of the list
        private void Renumber(int fromindex)
        {
            // Each child from fromindex onward gets its list position through UpdateIndex. A child
            // that is a container then passes that position and this node's depth to all of its
            // descendants through RenumberContainerIndex. For example, a child moved to position 3
            // under a node at depth 1 calls UpdateIndex(3), and each of its descendants gets
            // UpdateContainerIndex(3, 1).
            int currentLevel = GetIndex().Count;
            for (int i = fromindex; i < ContainerItems.Count; i++)
            {
                IndexedAutomationEntry entry = ContainerItems[i];
                entry.UpdateIndex(i);
                IndexedAutomationEntryContainer container = entry as IndexedAutomationEntryContainer;
                if (container != null)
                {
                    container.RenumberContainerIndex(i, currentLevel);
                }
            }
        }

        // needed for TreeView
        // renumbers the items but here not add/insert actions
        private void RenumberContainerIndex(int containerindex, int indexposition)
        {
            // A negative depth is clamped to 0.
            indexposition = indexposition < 0 ? 0 : indexposition;
            // Every child at every depth below this node gets the same two values. Unlike
            // Renumber, no child's own position is changed.
            for (int i = 0; i < ContainerItems.Count; i++)
            {
                IndexedAutomationEntry entry = ContainerItems[i];
                entry.UpdateContainerIndex(containerindex, indexposition);
                IndexedAutomationEntryContainer container = entry as IndexedAutomationEntryContainer;
                if (container != null)
                {
                    container.RenumberContainerIndex(containerindex, indexposition);
                }
            }
        }

        /// <summary>
        /// Reconciles ContainerItems with the wrapped container's current entries on the
        /// dispatcher. When the node count is at most the entry count, missing entries are
        /// appended, or the tail is cut and rebuilt. Otherwise nodes whose entries are gone are
        /// removed. Items that are not IAmContainerReference are left untouched. Any exception is
        /// passed to Utils.HandleException and not rethrown, so the tree can stay partly rebuilt.
        /// </summary>
        public void RebuildIndexedAutomation()
        {
            AutomationEntry entry = Item;
            var parentitem = entry as IAmContainerReference;
            if (parentitem != null)
            {
                Stopwatch time = new Stopwatch();
                time.Start();
                TaskServices.PerformInvokeDispatcherAction(() =>
               {
                   try
                   {
                       var container = parentitem.GetContainer();
                       List<AutomationEntry> parententries = container?.AutomationEntries;

                       List<int> parentindex = GetIndex();
                       IndexedAutomationEntry.SetCurrent(parentindex);
                       int currentLevel = parentindex.Count;
                       // A missing container, or one that is an Automation, builds its children at
                       // depth 0 regardless of this node's own index.
                       if (container == null || container is Automation)
                       {
                           currentLevel = 0;
                       }

                       // If either count is null the lifted comparison is false, and control goes
                       // to the removal branch. There the null check on parententries keeps
                       // anything from being removed, so a missing container leaves the children
                       // unchanged.
                       if (ContainerItems?.Count <= parententries?.Count)
                       {
                           for (int i = 0; i < parententries.Count; i++)
                           {
                               // Entries are matched to nodes by reference on Item, searching all
                               // nodes, not only the one at position i.
                               if (!ContainerItems.Any(c => c.Item == parententries[i]))
                               {
                                   int entries = 0;
                                   // (ContainerItems.Count == 0) no entries yet, wanted to add to 0 position new created item
                                   if (ContainerItems.Count != 0)
                                   {
                                       // Determine last inserted entry
                                       if (ContainerItems.LastOrDefault().Index.Contains(","))
                                       {
                                           // Index is a comma-separated path, and only its last
                                           // component is this node's position. For example,
                                           // "1,4,2" gives 2 and "3" gives 3. A component that is
                                           // not a number makes Convert.ToInt32 throw, which ends
                                           // up in the catch below.
                                           var index = ContainerItems.LastOrDefault().Index.Split(',');
                                           entries = Convert.ToInt32(index[index.Length - 1]);
                                       }
                                       else
                                       {
                                           entries = Convert.ToInt32(ContainerItems.LastOrDefault().Index);
                                       }
                                   }

                                   // fully rebuild tree when new entries are added in middle or beginning
                                   // rebuild when there are no entries, this is used when all used entries are removed
                                   if (i > entries || (entries == 0 && ContainerItems.Count == 0))
                                   {
                                       var entryelement2 = parententries[i] as IAmContainerReference;
                                       if (entryelement2 != null)
                                       {
                                           var inditemcontainer = new IndexedAutomationEntryContainer(i, currentLevel, entryelement2) { Parent = this };
                                           inditemcontainer.RebuildIndexedAutomation();
                                           ContainerItems.Add(inditemcontainer);
                                       }
                                       else
                                       {
                                           var inditem = new IndexedAutomationEntry(i, currentLevel, parententries[i]) { Parent = this };
                                           ContainerItems.Add(inditem);
                                       }

                                       // Reads the new node back by position i. This relies on
                                       // nodes 0 to i-1 already existing, which holds because the
                                       // loop handles entries in order and cuts the tail as soon
                                       // as a gap appears.
                                       var indexitem = ContainerItems[i];
                                       CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexitem);
                                       CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexitem.Parent);
                                   }
                                   else
                                   {
                                       // An example of the insert case: entries [A,X,B,C] with
                                       // nodes A,B,C give a missing X at i = 1, which is not above
                                       // 2. Nodes B and C are disposed and removed, and the
                                       // recursive rebuild then appends X, B and C as new nodes
                                       // with fresh indices.
                                       while (i < ContainerItems.Count)
                                       {                                    
                                           ContainerItems[i].Dispose();
                                           ContainerItems.RemoveAt(i);
                                       }
                                       RebuildIndexedAutomation();
                                       CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                                   }
                               }
                               else
                               {                                 
                                   // The entry already has a node. Assuming that node sits at
                                   // position i, a container child is reconciled recursively so
                                   // that changes deeper in the tree are picked up too.
                                   var containerItem = ContainerItems[i] as IndexedAutomationEntryContainer;
                                   if (containerItem != null)
                                   {
                                       containerItem.RebuildIndexedAutomation();
                                   }
                               }
                           }
                       }
                       else
                       {
                           // Reached when there are more nodes than entries, or when a count is
                           // null. Each node whose Item is no longer in the container is treated
                           // as removed.
                           for (int i = 0; i < ContainerItems.Count; i++)
                           {
                               var indexedEntry = ContainerItems[i];
                               if (parententries != null && !parententries.Contains(indexedEntry.Item))
                               {
                                   // A stale last node is simply dropped. The continue then ends
                                   // the loop, because i + 1 now exceeds the count.
                                   if (i == ContainerItems.Count - 1)
                                   {
                                       ContainerItems[i].Dispose();
                                       ContainerItems.RemoveAt(i);
                                       CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                                       continue;
                                   }
                                   else
                                   {
                                       // A stale node in the middle or at the front would leave
                                       // later indices off. Every node from i onward is disposed
                                       // and removed, and the recursive call rebuilds the tail
                                       // from the entries.
                                       while (i < ContainerItems.Count)
                                       {
                                           ContainerItems[i].Dispose();
                                           ContainerItems.RemoveAt(i);
                                       }
                                       RebuildIndexedAutomation();
                                       CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(this);
                                   }
                               }
                           }
                       }
                   }
                   catch (Exception e)
                   {
                       Utils.HandleException(e, false);
                   }
               });

                time.Stop();
            }
        }

        /// <summary>
        /// Adds to counter and returns the new total, visiting only container children. A child
        /// wrapping an IAmContainerReference adds its entry count times its repeats, so 5 entries
        /// repeated 3 times add 15, and then its own subtree is added. Any other container child
        /// adds this node's child count, not its own. Non-container children add nothing directly.
        /// </summary>
        public int DetermineMaximumProgressIndex(int counter)
        {
            foreach (var item in ContainerItems)
            {
                var containeritem = item as IndexedAutomationEntryContainer;
                if (containeritem != null)
                {
                    var reference = containeritem.Item as IAmContainerReference;
                    if (reference != null)
                    {
                        counter += (reference.AutomationEntries.Count) * reference.GetNrOfRepeats();
                        counter = containeritem.DetermineMaximumProgressIndex(counter);
                    }
                    else
                    {
                        counter += ContainerItems.Count;
                        counter = containeritem.DetermineMaximumProgressIndex(counter);
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// For the node found by GetValidContainer, runs each enabled SetFiducialEntry child marked
        /// ExecuteAtStart, in child order. The image-processing window is cleaned up first. Each
        /// fiducial is bracketed by run messages and by pause and cancel checks, and cancellation
        /// returns at once.
        /// </summary>
        private void ExecuteImageDetectFiducialEntries()
        {
            var container = IndexedAutomationHelpers.GetValidContainer(this);
            if (container != null)
            {
                var containeritems = container.ContainerItems;
                if (container.Item != null && containeritems != null && containeritems.Count > 0)
                {
                    // The filter is lazy, so Count() and the foreach each enumerate the children
                    // again.
                    var indexedfiducialentries = containeritems.Where(i =>
                    {
                        var execfiducial = i.Item as SetFiducialEntry;
                        return execfiducial != null && execfiducial.ExecuteAtStart && !execfiducial.IsDisabled;
                    });
                    if (indexedfiducialentries != null && indexedfiducialentries.Count() > 0)
                    {
                        // The run settings come from this node's Item, while the fiducials come
                        // from the resolved container's children.
                        var runsettings = Item.GetActiveRunSettings();
                        runsettings.CleanupImageProcessWindow();

                        foreach (var inditem in indexedfiducialentries)
                        {
                            PauseIfRequested();
                            if (runsettings.CancelAutomation())
                            {
                                return;
                            }

                            var fiducial = inditem.Item as SetFiducialEntry;
                            if (fiducial != null)
                            {
                                Item.SetRunAutomationMessage("Executing fiducial: '" + fiducial.Name + "' at start.");
                                (inditem.Item as SetFiducialEntry).SafeExecuteFiducial(inditem, true);
                                Item.SetRunAutomationMessage("Performed executing fiducial: '" + fiducial.Name + "' at start.");
                            }

                            PauseIfRequested();
                            if (runsettings.CancelAutomation())
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs test image processing for the current cell of the resolved container, then a manual
        /// correction step for positions that need one. Cancellation only breaks out of the loops,
        /// so the cleanup calls after them still run, as the comments in the loops note.
        /// </summary>
        private void ExecuteTestImageDetectEntries()
        {
            var container = IndexedAutomationHelpers.GetValidContainer(this);
            if (container != null)
            {
                var containerref = container.Item as AutomationEntryContainer;
                var containeritems = container.ContainerItems;
                if (containerref != null && containeritems != null && containeritems.Count > 0)
                {
                    var indexedtestimageprocessingentries = containeritems.Where(i =>
                    {
                        var testimageprocessing = i.Item as TestImageProcessingEntry;
                        return testimageprocessing != null && !testimageprocessing.IsDisabled;
                    });

                    if (indexedtestimageprocessingentries != null && indexedtestimageprocessingentries.Count() > 0)
                    {
                        // The fiducial monitor window is cleaned up and the test image processing
                        // is loaded before the monitor is shown. Positions are therefore read
                        // after LoadTestImageProcessing.
                        var runsettings = containerref.GetActiveRunSettings();
                        runsettings?.CleanupFiducialMonitorWindow();
                        containerref.LoadTestImageProcessing();

                        containerref.SetRunAutomationMessage(string.Format("Executing test image processing at start of container [{0}].", containerref));
                        runsettings.ShowImageProcessingMonitor();

                        // Only positions whose key contains the current cell postfix are processed
                        // in this pass.
                        string currentpostfix = containerref.GetCurrentCellPostfix();
                        foreach (var keypair in containerref.TestImageProcessingPositions)
                        {
                            if (keypair.Key.Contains(currentpostfix))
                            {
                                PauseIfRequested();
                                if (runsettings.CancelAutomation())
                                {
                                    // cannot return here, otherwise image processing window is not properly taken down
                                    break;
                                }

                                // Finds the enabled child node whose entry is the
                                // TestImageProcessingEntry of this position. Positions without
                                // such a node are skipped.
                                var inditem = indexedtestimageprocessingentries.FirstOrDefault(i =>
                                {
                                    var testimageprocessing = i.Item as TestImageProcessingEntry;
                                    return testimageprocessing != null && testimageprocessing == keypair.Value.TestWithImageProcessing;
                                });
                                if (inditem != null)
                                {
                                    if (keypair.Value != null)
                                    {
                                        containerref.SetRunAutomationMessage(string.Format("Image processing started for: {0}, perform test: {1}", keypair.Value.Designation, keypair.Value.PerformTest));
                                        keypair.Value.TestWithImageProcessing?.ExecImageDetect(inditem);
                                        containerref.SetRunAutomationMessage(string.Format("Image processing ended for: {0}, perform test: {1}", keypair.Value.Designation, keypair.Value.PerformTest));
                                    }
                                }

                                PauseIfRequested();
                                if (runsettings.CancelAutomation())
                                {
                                    // cannot return here, otherwise image processing window is not properly taken down
                                    break;
                                }
                            }
                        }

                        containerref.SetRunAutomationMessage(string.Format("Performed executing test image processing at start of container [{0}].", containerref));
                        // Blocks the calling thread for one second between detection and the
                        // manual correction step.
                        Thread.Sleep(1000);
                        // The manual correction list takes every position with manual correction
                        // enabled whose PerformTest is false, with no filter on the cell postfix.
                        // ToList fixes the set before the correction loop runs.
                        var manualcorrectionpositions = containerref.TestImageProcessingPositions.Where(k => k.Value.TestWithImageProcessing.EnableManualCorrection && !k.Value.PerformTest).ToList();
                        if (manualcorrectionpositions != null && manualcorrectionpositions.Count() > 0)
                        {
                            containerref.SetRunAutomationMessage(string.Format("Executing manual correction for failed image processing at start of container [{0}].", containerref));

                            runsettings.CleanupImageProcessWindow();
                            // The manual correction view is shown only when a tester exists and
                            // the run was not cancelled. The corrections below are attempted
                            // either way.
                            var tester = containerref.GetTester(); 
                            if (tester != null && !runsettings.CancelAutomation())
                            { 
                                var indexedautomation = GetIndexedAutomation();
                                runsettings?.ShowImageProcessingManualCorrection(tester, indexedautomation);
                            }

                            foreach (var keypair in manualcorrectionpositions)
                            {
                                PauseIfRequested();
                                if (runsettings.CancelAutomation())
                                {
                                    // cannot return here, otherwise image processing window is not properly taken down
                                    break;
                                }

                                // Unlike the detection pass, this search covers all children,
                                // including disabled TestImageProcessingEntry nodes.
                                var inditem = containeritems.FirstOrDefault(i =>
                                {
                                    var testimageprocessing = i.Item as TestImageProcessingEntry;
                                    return testimageprocessing != null && testimageprocessing == keypair.Value.TestWithImageProcessing;
                                });
                                if (inditem != null)
                                {
                                    containerref.SetRunAutomationMessage(string.Format("Manual correction started for: {0}, perform test: {1}", keypair.Value.Designation, keypair.Value.PerformTest));
                                    keypair.Value.TestWithImageProcessing.ManualCorrection(inditem);
                                    containerref.SetRunAutomationMessage(string.Format("Manual correction ended for: {0}, perform test: {1}", keypair.Value.Designation, keypair.Value.PerformTest));
                                }

                                PauseIfRequested();
                                if (runsettings.CancelAutomation())
                                {
                                    // cannot return here, otherwise image processing window is not properly taken down
                                    break;
                                }
                            }
                            // Runs after the loop even when it was left by a cancellation break.
                            runsettings.CleanupManualCorrection();

                            containerref.SetRunAutomationMessage(string.Format("Performed manual correction for failed image processing at start of container [{0}].", containerref));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks Parent links up to the top node. There, a wrapped Automation is asked for its
        /// indexed tree through the out parameter, and the result is returned if it is an
        /// IndexedAutomation. A top node that does not wrap an Automation yields null.
        /// </summary>
        private IndexedAutomation GetIndexedAutomation()
        {
            if (Parent == null)
            {
                Automation auto = Item as Automation;
                if (auto == null)
                    return null;

                IndexedAutomationEntryContainer container;
                auto.AutomationTreeStructureToIndexedAutomationTreeStructure(out container);
                return container as IndexedAutomation;
            }

            return Parent.GetIndexedAutomation();
        }

        /// <summary>
        /// Resets the automation's sample definition counters, then collects picture positions with
        /// file paths for the whole subtree and passes them to the base control's PictureRun.
        /// Nothing is photographed in skip-test mode, without a tester, without children, with no
        /// positions, or when no camera matches the configured camera position.
        /// </summary>
        public void ExecutePictureRunBeforeTest(bool useSafeZHeight)
        {
            var item = Item;
            if (item != null)
            {
                var runsettings = item.GetActiveRunSettings();
                var tester = item.GetTester();
                var container = item.GetAutomation();
                if (container != null)
                {
                    container.ResetSampleDefinitionCounters();
                }
                if (runsettings != null && !runsettings.SkipTestMode && tester != null && ContainerItems != null && ContainerItems.Count > 0)
                {
                    // Execute pictures run before test in container for each repeat and preconfigured sample combinations
                    var positions = GetPositionsForPictureRunBeforeTest(new List<Tuple<Position, string>>());

                    if (positions != null && positions.Count > 0)
                    {
                        var cam = tester.CameraFromStagePosition(runsettings.CameraPosition);

                        if (cam != null)
                        {
                            if (runsettings.CameraExposure != null)
                            {
                                // Exposure is applied only when set, while the focus area is
                                // always assigned from the run settings before the picture run
                                // starts.
                                cam.ApplyExposureParameters(runsettings.CameraExposure);
                            }
                            cam.FocusArea = runsettings.CameraFocusArea;
                            // Z height is used here to handle calibration errors with test with small method parameters 
                            // field of view, for example 3 * 3 mm.
                            runsettings.BaseControl.PictureRun(positions, runsettings.CameraPosition, runsettings.SafeZHeight);
                        }
                    }                 
                }
            }
        }

        /// <summary>
        /// Clears the last sequence numbers of every enabled test in the list. It is called before
        /// and after the collection pass, so the sequence numbers advanced only to build file names
        /// do not persist past that pass.
        /// </summary>
        private void ResetTestIndexEntriesSampleDefinitions(List<IndexedAutomationEntry> testindexentries)
        {
            foreach (var inditem in testindexentries)
            {
                var test = inditem.Item as TestEntry;
                if (test != null && !test.IsDisabled)
                {
                    test.GetSampleDefinition().ResetLastSequenceNumbers();
                }
            }
        }

        // this function cannot use the ReadTestResult for a TestAtPositionEntry in the ViewModelAutomationCommands
        // for performance issues
        protected internal List<Tuple<Position, string>> GetPositionsForPictureRunBeforeTest(List<Tuple<Position, string>> positionswithnames)
        {
            // Appends to positionswithnames and returns the same list, so recursive calls keep
            // adding to one accumulator. For each repeat of this node's container, sub-containers
            // are collected first, with all of their own repeats, and then this container's tests.
            // For example, with 2 outer repeats and a sub-container of 3 repeats holding one
            // qualifying test, 6 sub-container positions are collected before the outer tests of
            // each repeat.
            var runsettings = GetActiveRunSettings();
            var container = IndexedAutomationHelpers.GetValidContainer(this);
            if (container != null)
            {
                var parent = Item as IAmContainerReference;
                if (parent != null)
                {
                    var containeritems = container.ContainerItems;
                    if (containeritems != null && containeritems.Count > 0)
                    {
                        // reset current position in AutomationEntries list used in IAmContainerReference
                        parent.ResetRepeatNr();
                        int nrofrepeats = parent.GetNrOfRepeats();
                        if (nrofrepeats > 0)
                        {
                            // Execute counter, for example number of leadframePosition move entries
                            for (int currentcounter = 1; currentcounter <= nrofrepeats; currentcounter++)
                            {
                                // The current repeat number is set before the positions are
                                // computed, so CalculateMove and the sample numbers see the state
                                // of that repeat.
                                parent.SetCurrentRepeatNr(currentcounter);

                                // all containers of this container with or without repeats
                                var listofcontainers = container.ContainerItems.OfType<IndexedAutomationEntryContainer>().ToList();

                                // all test items of this container with or without repeats
                                var listoftestitems = container.ContainerItems.Where(c => c.Item is TestEntry).ToList();
                                if (listofcontainers != null && listofcontainers.Count > 0)
                                {
                                    foreach (var containeritem in listofcontainers)
                                    {
                                        positionswithnames = containeritem.GetPositionsForPictureRunBeforeTest(positionswithnames);
                                    }
                                }

                                if (listoftestitems != null && listoftestitems.Count > 0 && listoftestitems.Count() > 0)
                                {
                                    ResetTestIndexEntriesSampleDefinitions(listoftestitems);

                                    foreach (var inditem in listoftestitems)
                                    {
                                        var test = inditem.Item as TestEntry;
                                        if (test != null && !test.IsDisabled)
                                        {

                                            var sampledef = test.GetSampleDefinition();
                                            // round the high GetCurrentSampleNumber to write sequential numbers
                                            sampledef.IncrementLastSequenceNumberForSampleNr(sampledef.GetCurrentSampleNr());

                                            if (sampledef != null && sampledef.PerformPictureRunWhenClosed && sampledef.PictureRunSettings != null && sampledef.PictureRunSettings.PictureBeforeTest)
                                            {
                                                var testAtPositionEntry = test as TestAtPositionEntry;
                                                if (testAtPositionEntry != null)
                                                {
                                                    // Find position to perform Picture Run Before Test
                                                    var methodparams = sampledef.Method as IMethodParametersForOneMeasurement;
                                                    if (methodparams != null)
                                                    {

                                                        // Check if the Method Parameters for this measurement are set to test (measurementactive)
                                                        if (!methodparams.ShouldTestBePerformedFromMethodParametersForOneMeasurement(testAtPositionEntry.MethodParametersForThisMeasurement))
                                                        {
                                                            // A measurement that is not marked active in its
                                                            // method parameters gets no picture.
                                                            continue;
                                                        }

                                                        string path = Path.Combine(runsettings.PicturePath, BaseMeasurement.SuggestTemporaryMeasurementPictureFilename(sampledef.GetCurrentSampleNr(), sampledef.CurrentSequenceNrForSampleNr(sampledef.GetCurrentSampleNr()), runsettings.MeasurementPictureExtension));
                                                        var pos = CalculateMoveHelpersForIndexedItems.CalculateMove(inditem);
                                                        if (pos == null)
                                                        {
                                                            continue; // No valid movement entry used so position is null
                                                        }
                                                        pos = Position.AddOffset(pos, sampledef.PictureRunSettings.Offset);
                                                        positionswithnames.Add(new Tuple<Position, string>(pos, path));
                                                        // Keeps a TestAtPositionEntry from also going
                                                        // through the generic path below. A
                                                        // TestAtPositionEntry whose method is not
                                                        // IMethodParametersForOneMeasurement falls through
                                                        // to that path instead.
                                                        continue;
                                                    }
                                                }

                                                // for all tests != TestAtPositionEntry do the following for performance issues:
                                                string path2 = Path.Combine(runsettings.PicturePath, BaseMeasurement.SuggestTemporaryMeasurementPictureFilename(sampledef.GetCurrentSampleNr(), sampledef.CurrentSequenceNrForSampleNr(sampledef.GetCurrentSampleNr()), runsettings.MeasurementPictureExtension));
                                                // The same file name and offset rules apply here,
                                                // without the active-measurement check. A null
                                                // position is skipped.
                                                var pos2 = CalculateMoveHelpersForIndexedItems.CalculateMove(inditem);
                                                if (pos2 != null)
                                                {
                                                    pos2 = Position.AddOffset(pos2, sampledef.PictureRunSettings.Offset);
                                                    positionswithnames.Add(new Tuple<Position, string>(pos2, path2));
                                                }
                                            }
                                        }
                                    }
                                    ResetTestIndexEntriesSampleDefinitions(listoftestitems);
                                }
                            }
                        }
                    }
                }
            }
            return positionswithnames;
        }


        /// <param name="preparelocations">used by tasks to build locations, read camera positions, testimages, etc.  Task are optimized to use better the constituentsets and coordinates</param>
        public virtual void ExecuteImageProcessing(bool useSafeZHeight, bool includeSubContainers, bool preparelocations = false, bool includetestimageprocessing = true)
        {           
            var item = Item;
            if (item != null)
            {
                if (item.IsDisabled)
                {
                    item.SetRunAutomationMessage("'" + Utils45.GetNameOfCallingFunction("ExecuteImageProcessing") + "' Disabled");
                    return;
                }
                var runsettings = item.GetActiveRunSettings();
                if (runsettings == null || item == null)
                {
                    return;
                }
                if (Prepare(false)) // Check automation container settings
                {
                    var parent = Item as IAmContainerReference;

                    // Used df01 and db01
                    if (preparelocations)
                    {
                        var cont = Item as AutomationEntryContainer;
                        if (cont != null)
                        {
                            // Locations are prepared before any repeat starts, and only when the
                            // item is an AutomationEntryContainer.
                            cont.PrepareLocations(true);
                        }
                    }

                    // Execute in all repeated containers
                    parent.ResetRepeatNr();
                    int nrofrepeats = parent.GetNrOfRepeats();
                    if (nrofrepeats > 0)
                    {
                        item.SetRunAutomationMessage($"{Index}, Execute image processing for container {parent}, repeats/cells: {nrofrepeats}");

                        // Execute counter, for example number of leadframePosition move entries
                        for (int currentcounter = 1; currentcounter <= nrofrepeats; currentcounter++)
                        {
                            // The repeat number must be set before detection, because the fiducial
                            // and test image passes read the current cell of the container. The
                            // returned display text is only used for messages.
                            var display = parent.SetCurrentRepeatNr(currentcounter);

                            if (display != null)
                            {
                                item.SetRunAutomationMessage($"{Index}, Execute image processing for {display}");
                            }

                            if (runsettings.CancelAutomation())
                            {
                                break;
                            }
                            ExecuteImageDetectFiducialEntries();

                            if (runsettings.CancelAutomation())
                            {
                                // cannot return here, otherwise image processing window is not properly taken down
                                break;
                            }
                            if (includetestimageprocessing)
                            {
                                ExecuteTestImageDetectEntries();
                            }

                            if (runsettings.CancelAutomation())
                            {
                                break;
                            }

                            if (display != null)
                            {
                                item.SetRunAutomationMessage($"{Index}, Performed execute image processing for {display}");
                            }
                            if (includeSubContainers)
                            {
                                item.SetRunAutomationMessage($"{Index},{parent}, Execute including sub containers during image detection");
                                foreach (var inditem in ContainerItems.OfType<IndexedAutomationEntryContainer>())
                                {
                                    PauseIfRequested();
                                    if (runsettings.CancelAutomation())
                                    {
                                        // This break leaves only the sub-container loop. The next
                                        // repeat then stops at the cancellation check that follows
                                        // SetCurrentRepeatNr.
                                        break;
                                    }
                                    inditem.ExecuteImageProcessing(useSafeZHeight, includeSubContainers, preparelocations, includetestimageprocessing);
                                    PauseIfRequested();
                                    if (runsettings.CancelAutomation())
                                    {
                                        break;
                                    }
                                }
                                item.SetRunAutomationMessage($"{Index},{parent.ToString()}, Performed execute including sub containers during image detection");
                            }
                        }
                        item.SetRunAutomationMessage($"{Index}, Performed execute image processing for container {parent.ToString()}, repeats/cells: {nrofrepeats}");

                        // The recalculation covers the full indexed automation from the view
                        // model, not just this subtree.
                        CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(ViewModelAutomationCommands.Instance.GetIndexedAutomation());
                    }                    
                }
            }          
        }

        /// <summary>
        /// Clears matrix locations on this node's AutomationEntryContainer, if it is one, and then
        /// recursively on every sub-container node.
        /// </summary>
        public void ResetMatrixLocations()
        {
            var autocontainerentry = Item as AutomationEntryContainer;
            if (autocontainerentry != null)
            {
                autocontainerentry.ResetMatrixLocations();
            }
            if (ContainerItems != null && ContainerItems.Count > 0)
            {
                var containeritems = ContainerItems.OfType<IndexedAutomationEntryContainer>();
                foreach (var iaec in containeritems)
                {
                    iaec.ResetMatrixLocations();
                }
            }
        }

        /// <summary>
        /// Fills a dictionary of MatrixEntry items by name, with the first name found kept. The out
        /// value is the same dictionary instance as currententries, so the caller's dictionary is
        /// filled in place. A newly added MatrixEntry's children are not searched, while a
        /// container node whose MatrixEntry name is already present is searched recursively.
        /// </summary>
        public void GetMatrixEntries(Dictionary<string, IAutomationMatrixSettings> currententries, out Dictionary<string, IAutomationMatrixSettings> allentries)
        {
            allentries = currententries;
            if (ContainerItems != null && ContainerItems.Count > 0)
            {
                foreach (var ict in ContainerItems)
                {
                    var matrix = ict.Item as MatrixEntry;
                    if (matrix != null && !allentries.ContainsKey(matrix.Name))
                    {
                        allentries.Add(matrix.Name, matrix);
                    }
                    else
                    {
                        var iaec = ict as IndexedAutomationEntryContainer;
                        if (iaec != null)
                        {
                            iaec.GetMatrixEntries(allentries, out allentries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks in tree order that fiducials are set up in the right order, carrying three flags
        /// through sub-containers via the out values. A TestImageProcessingEntry or ExecuteAtStart
        /// SetFiducialEntry before any ExecuteCombinedFiducialsEntry, or a combined entry after a
        /// required fiducial, sets the error flag and stops. For example, [Combined, SetFiducial(at
        /// start), TestImageProcessing] passes, and a second Combined after it fails.
        /// </summary>
        public void CheckContainer(bool combinedfiducialrequired, bool combinedfiducialfound, bool combinedfiducialerror,
            out bool currentfiducialrequired, out bool currentfiducialfound, out bool currentfiducialerror)
        {
            currentfiducialrequired = combinedfiducialrequired;
            currentfiducialfound = combinedfiducialfound;
            currentfiducialerror = combinedfiducialerror;
            // An error from an earlier subtree is passed back unchanged without looking at this
            // node.
            if (currentfiducialerror)
            {
                return;
            }
            foreach (var item in ContainerItems)
            {
                var container = item as IndexedAutomationEntryContainer;
                if (container != null)
                {
                    // Flags set inside a sub-container stay in effect for the siblings after it.
                    // The sub-container node's own Item is not checked, because of the continue.
                    container.CheckContainer(currentfiducialrequired, currentfiducialfound, currentfiducialerror,
                        out currentfiducialrequired, out currentfiducialfound, out currentfiducialerror);
                    if (currentfiducialerror)
                    {
                        return;
                    }
                    continue;
                }
                var fiducialentry = item.Item as ExecuteCombinedFiducialsEntry;
                if (fiducialentry != null)
                {
                    var inc = fiducialentry.IncludeSubContainers;
                    if (currentfiducialrequired)
                    {
                        currentfiducialerror = true;
                        return;
                    }
                    else
                    {
                        // Found takes IncludeSubContainers, so a combined entry with that flag off
                        // counts as not found for the entries that follow.
                        currentfiducialfound = inc;
                    }
                }

                var fid = item.Item as SetFiducialEntry;
                if (fid != null && fid.ExecuteAtStart)
                {
                    currentfiducialrequired = true;
                    if (!currentfiducialfound)
                    {
                        currentfiducialerror = true;
                        return;
                    }
                }
                if (item.Item is TestImageProcessingEntry && !currentfiducialfound)
                {
                    currentfiducialerror = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Counts only the children's entries, recursively; the container itself adds nothing, and
        /// an empty container gives 0.
        /// </summary>
        public override int CountEntries()
        {
            return ContainerItems.Sum(e => e.CountEntries());
        }

        /// <summary>
        /// Flattens the subtree in pre-order, with each child followed by its descendants. This
        /// node itself is not included.
        /// </summary>
        public override List<IndexedAutomationEntry> GetSubEntries()
        {
            var result = new List<IndexedAutomationEntry>();

            foreach (var item in ContainerItems)
            {
                result.Add(item);
                result.AddRange(item.GetSubEntries());
            }

            return result;
        }

        /// <summary>
        /// Decides whether this container takes part when a run starts at GetAutomationStartIndex.
        /// Automation, MatrixEntry and PatternEntry items always do. Other nodes do when they are
        /// the start node, an ancestor of it, or ordered after it. For start "2,3": "2" and "2,5"
        /// run, while "1" and "2,1" do not.
        /// </summary>
        public override bool ShouldExecute()
        {
            if (this.Item is Automation || this.Item is MatrixEntry || this.Item is PatternEntry)
                return true;

            if (GetAutomationStartIndex() == this.Index || GetAutomationStartIndex().StartsWith(this.Index + ","))
                return true;

            if (CompareTreeIndex(this.Index, GetAutomationStartIndex()) >= 0)
                return true;

            return false;
        }

        /// <summary>
        /// Compares two index paths component by component, numerically when both parts parse and
        /// ordinally otherwise. When the shared components are equal, the shorter path sorts first.
        /// For example, "2,10" is after "2,9" (10 &gt; 9), and "2" is before "2,0".
        /// </summary>
        private static int CompareTreeIndex(string a, string b)
        {
            var pa = a.Split(',');
            var pb = b.Split(',');
            for (int i = 0; i < Math.Min(pa.Length, pb.Length); i++)
            {
                int na, nb;
                int result = int.TryParse(pa[i], out na) && int.TryParse(pb[i], out nb)
                    ? na.CompareTo(nb)
                    : string.CompareOrdinal(pa[i], pb[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return pa.Length.CompareTo(pb.Length);
        }

        /// <summary>
        /// For each repeat of the wrapped container, first executes the container entry itself
        /// through SafeExecute and then each child in order, recursing into child containers. The
        /// repeats stop early when EndRepeatingExecution reports true. The cancellation checks in
        /// the child loop only leave that loop, since the repeat loop has no cancellation check of
        /// its own.
        /// </summary>
        public override void Execute(bool useSafeZHeight = false)
        {
            if (!this.ShouldExecute())
                return;

            var item = Item;
            if (item != null)
            {
                var runsettings = item.GetActiveRunSettings();
                if (runsettings == null || runsettings.CancelAutomation())
                {
                    return;
                }
                var parent = Item as IAmContainerReference;
                if (parent != null && item != null)
                {
                    parent.ResetRepeatNr();
                    int nrofrepeats = parent.GetNrOfRepeats();
                    item.SetRunAutomationMessage($"{Index}, Execute container '{parent}', repeats: {nrofrepeats}");

                    for (int currentcounter = 1; currentcounter <= nrofrepeats; currentcounter++)
                    {
                        if (parent.EndRepeatingExecution())
                        {
                            break;
                        }
                        // The repeat number is set before SafeExecute and before the children run,
                        // so they see the current repeat, for example the current leadframe
                        // position.
                        var display = parent.SetCurrentRepeatNr(currentcounter);

                        if (display != null)
                        {
                            item.SetRunAutomationMessage($"{Index}, Execute '{display}'");
                        }

                        item.SafeExecute(this, useSafeZHeight);

                        try
                        {
                            var container = IndexedAutomationHelpers.GetValidContainer(this);
                            if (container != null)
                            {
                                var entrycontainer = container.Item as AutomationEntryContainer;
                                var pattern = container.Item as PatternReference;
                                if (pattern != null)
                                {
                                    // For a PatternReference, the referenced pattern decides
                                    // through ProcessContainer whether the children run.
                                    entrycontainer = pattern.Pattern;
                                }
                                if (entrycontainer.ProcessContainer())
                                {
                                    var containeritems = container.ContainerItems;
                                    if (containeritems != null && containeritems.Count > 0)
                                    {
                                        foreach (var inditem in containeritems)
                                        {
                                            if (runsettings.CancelAutomation())
                                            {
                                                break;
                                            }
                                            // The shared progress index is advanced once per
                                            // child, before the child runs, including plain
                                            // entries.
                                            IndexedAutomation.IncrementProgressIndex();
                                            var container2 = inditem as IndexedAutomationEntryContainer;
                                            if (container2 != null)
                                            {
                                                PauseIfRequested();
                                                if (runsettings.CancelAutomation())
                                                {
                                                    break;
                                                }
                                                container2.Execute(useSafeZHeight);
                                                PauseIfRequested();
                                                if (runsettings.CancelAutomation())
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                PauseIfRequested();
                                                if (inditem != null)
                                                {
                                                    if (runsettings.CancelAutomation())
                                                    {
                                                        break;
                                                    }
                                                    inditem.Execute(useSafeZHeight);
                                                    PauseIfRequested();
                                                    if (runsettings.CancelAutomation())
                                                    {
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    Trace.WriteLine("  inditem == null");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (WELRORAApplicationException x)
                        {
                            // An application exception from a child ends only the current repeat
                            // when the container allows it to be swallowed, or when there is no
                            // container reference. The loop then continues with the next repeat,
                            // and any other exception propagates.
                            if (parent == null || parent.ExceptionMayBeSwallowedToContinueWithNextLeadframe(x))
                            {
                                Trace.WriteLine(string.Format("{0}: Continue with next container item (for example next leadframe) after '{1}'",
                                    Item.GetType(), x.Message));
                            }
                            else
                            {
                                throw;
                            }
                        }

                        if (display != null)
                        {
                            item.SetRunAutomationMessage($"{Index}, Performed '{display}'");
                        }
                    }

                    item.SetRunAutomationMessage($"{Index}, Performed execute container '{parent.ToString()}', repeats: {nrofrepeats}");
                }
            }

        }

        /// <summary>
        /// The node is shown as its index path, for example "2,3".
        /// </summary>
        public override string ToString()
        {
            return Index;
        }

        /// <summary>
        /// Enumerates the current ContainerItems, so a foreach over the node visits its direct
        /// children.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return this.ContainerItems.GetEnumerator();
        }

        /// <summary>
        /// Detaches this node from its parent, disposes every child and thus the whole subtree, and
        /// clears Item, all before the base class disposes. A second call does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                Parent = null;
                foreach (var item in this.ContainerItems)
                {
                    item.Dispose();
                }
                Item = null;
            }

            _disposed = true;

            base.Dispose(disposing);
        }
    }
}
