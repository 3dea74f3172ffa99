/*
 * Runs the automation editor's toolbar commands against the current selection. A shared instance
 * holds the editor view model, its parent window and an indexed automation, and each relay command
 * reads `SelectedItems` or `SelectedItem` from that editor. Most commands prefer the
 * multi-selection when it has entries and fall back to the single selected item otherwise. They
 * then change the underlying `AutomationEntry` objects and their `IndexedAutomationEntry` wrappers
 * together, recalculating positions or indexes as needed. `SetEditor` and `SetEditorWindow` need
 * to be called before the commands run, since `Move` and `ChangeEndPositionParent` read `_editor`
 * without a null check.
 */
#pragma warning disable

using AutomationModel.Entries;
using AutomationModel.Helpers;
using AutomationModel.Properties;
using AutomationModel.Views;
using AutomationModel.Wizards.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Collections;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Raises property-change notifications through `OnPropertyChanged` from its base class, so
    /// `Disable` and `IsWELRORAUser` can be bound.
    /// </summary>
    public sealed class ViewModelAutomationCommands : SimpleINotifyPropertyChangedImplementation
    {
        #region Private Member
        /// <summary>
        /// Set by `SetEditor` and set back to null by `ClearEditor`; every command reads its
        /// selection from here.
        /// </summary>
        ViewModelAutomationEditor _editor;
        /// <summary>
        /// Owner window for the transfer-position dialog and parent for the unused-pattern message
        /// box.
        /// </summary>
        Window _parent;
        /// <summary>
        /// Taken from the first editor passed to `SetEditor` while still null; later editors do not
        /// replace it, only `SetIndexedAutomation` does.
        /// </summary>
        IndexedAutomation _indexedautomation;
        bool _disable;
        bool _isWELRORAUser;
        #endregion

        #region Public Properties Disable,IsWELRORAUser
        public bool Disable
        {
            get => _disable;
            // Applies the new value to the current selection only when it actually changes, so
            // assigning true twice does not re-disable entries. The Disable and Enable commands
            // call the helper directly and leave this property unchanged.
            set
            {
                if (_disable != value)
                {
                    _disable = value;

                    DisableOrEnableSelectedAutomationEntries(_disable);

                    OnPropertyChanged();
                }
            }
        }
        public bool IsWELRORAUser
        {
            get => _isWELRORAUser;
            set
            {
                if (_isWELRORAUser != value)
                {
                    _isWELRORAUser = value;

                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Public Command Properties
        public ICommand ChangeEndPositionParentCommand { get; private set; }

        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDownCommand
        {
            get;
            private set;
        }

        public ICommand TransferAutomationPositionCommand { get; private set; }
        public ICommand DisableSelectedAutomationEntriesCommand
        {
            get;
            private set;
        }
        public ICommand EnableSelectedAutomationEntriesCommand
        {
            get;
            private set;
        }

        public ICommand UpdateToolToCameraOffsetsCommand
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// A shared instance used by other code; the constructor stays public, but
        /// `SetAndGetEditorSelection` always reads the indexed automation from this instance,
        /// whichever object it runs on.
        /// </summary>
        public static ViewModelAutomationCommands Instance { get; } = new ViewModelAutomationCommands();

        #region Construction
        /// <summary>
        /// Each command is wrapped in a `RelayCommand` together with a name such as
        /// `ViewModelAutomationCommands.MoveUp`.
        /// </summary>
        public ViewModelAutomationCommands()
        {
            ChangeEndPositionParentCommand = new RelayCommand(ChangeEndPositionParent, $"{nameof(ViewModelAutomationCommands)}.{nameof(ChangeEndPositionParent)}");
            MoveUpCommand = new RelayCommand(MoveUp, $"{nameof(ViewModelAutomationCommands)}.{nameof(MoveUp)}");
            MoveDownCommand = new RelayCommand(MoveDown, $"{nameof(ViewModelAutomationCommands)}.{nameof(MoveDown)}");
            TransferAutomationPositionCommand = new RelayCommand(TransferAutomationPosition, $"{nameof(ViewModelAutomationCommands)}.{nameof(TransferAutomationPosition)}");
            DisableSelectedAutomationEntriesCommand = new RelayCommand(DisableSelectedAutomationEntries, $"{nameof(ViewModelAutomationCommands)}.{nameof(DisableSelectedAutomationEntries)}");
            EnableSelectedAutomationEntriesCommand = new RelayCommand(EnableSelectedAutomationEntries, $"{nameof(ViewModelAutomationCommands)}.{nameof(EnableSelectedAutomationEntries)}");
            UpdateToolToCameraOffsetsCommand = new RelayCommand(UpdateToolToCameraOffsets, $"{nameof(ViewModelAutomationCommands)}.{nameof(UpdateToolToCameraOffsets)}");
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// A null editor is accepted: the trace uses null-conditional access and an existing
        /// indexed automation is kept.
        /// </summary>
        public void SetEditor(ViewModelAutomationEditor editor)
        {
            Trace.WriteLine($"{nameof(ViewModelAutomationCommands)}.{nameof(SetEditor)}, loading automation editor with automation : '{editor?.Automation?.AutomationName}'");
            _editor = editor;
            if (_indexedautomation == null)
            {
                _indexedautomation = _editor?.IndexedAutomation;
            }
        }
        #endregion

        #region Internal Command Methods Definition
        /// <summary>
        /// Does nothing unless both arguments are non-null. The confirmation runs through
        /// `TaskServices.PerformInvokeDispatcherAction` and defaults to No. Only on Yes does it
        /// remove every pattern entry with the same name, duplicates included, and then drop that
        /// name from the container's known names.
        /// </summary>
        public void RemovePatternsDialog(PatternReference entry, AutomationEntryContainer container)
        {
            if (entry != null && container != null)
            {
                TaskServices.PerformInvokeDispatcherAction(delegate ()
                {
                    if (Utils.MessageBoxImpl.MessageBoxShow(_parent, string.Format(Resources.Delete_Unused_Pattern_Dialog, entry.Name), string.Format(Resources.Delete_Unused_Pattern_Dialog_Title, entry.Name), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        container.PatternEntries.RemoveAll(p => p.Name == entry.Name);
                        container.RemoveNameFromKnownNames(entry.Name);
                    }
                });
            }
        }

        /// <summary>
        /// Looks up the first indexed wrapper of the given entry in the shared indexed automation.
        /// It selects that wrapper in the editor and returns it. If no wrapper is found or no
        /// editor is set, it returns null and leaves the selection unchanged.
        /// </summary>
        public IndexedAutomationEntry SetAndGetEditorSelection(AutomationEntry automationentry)
        {
            IndexedAutomationEntry indexedentry =IndexedAutomationHelpers.GetFirstIndexedAutomationEntryFromEntry(automationentry, Instance.GetIndexedAutomation());
            if (indexedentry != null && _editor != null)
            {
                _editor.SelectedItem = indexedentry;
                return indexedentry;
            }
            return null;
        }

        public void SetEditorSelection(AutomationEntry automationentry)
        {
            SetAndGetEditorSelection(automationentry);
        }

        /// <summary>
        /// Recalculates the whole indexed container first and then the wrappers of this one entry;
        /// without an editor both helpers receive null.
        /// </summary>
        public void UpdateIndexedAutomation(AutomationEntry entry)
        {
            CalculationHelpersForIndexedAutomation.CalculateIndexedEntryContainerAfterLoad(_editor?.IndexedAutomation);
            CalculationHelpersForIndexedAutomation.CalculateIndexedEntriesForAutomationEntry(_editor?.IndexedAutomation, entry);
        }

        public void SetEditorWindow(Window parent)
        {
            _parent = parent;
        }

        public IndexedAutomation GetIndexedAutomation()
        {
            return _indexedautomation;
        }

        public void SetIndexedAutomation(IndexedAutomation indexedautomation)
        {
            _indexedautomation = indexedautomation;
        }

        public Window GetEditorWindow()
        {
            return _parent;
        }

        /// <summary>
        /// Only the editor reference is dropped; the parent window and indexed automation stay as
        /// they were.
        /// </summary>
        public void ClearEditor()
        {
            Trace.WriteLine($"{nameof(ViewModelAutomationCommands)}.{nameof(ClearEditor)}, clear the automation editor");
            _editor = null;
        }
        #endregion

        #region Private Command Methods Definition
        void ChangeEndPositionParent()
        {
            // With a null or empty multi-selection nothing happens and no message is shown.
            if(_editor.SelectedItems!=null && _editor.SelectedItems.Count>0)
            {
                // `Where` is lazy, so `Count`, `FirstOrDefault` and the loop below each re-run
                // this filter over the current selection.
                var clist = _editor.SelectedItems.Where(c => c.Item is TestAtPositionEntry t && t.WireDetectMode == true);
                if(clist!=null && clist.Count()>0)
                {
                    var citem = clist.FirstOrDefault();
                    var t = citem?.Item as TestAtPositionEntry;
                    // The first matching entry asks for the second-bond fiducial; when that
                    // returns false nothing changes. Otherwise its resulting `EndPointParentName`
                    // is copied to every other matching entry.
                    if(t.SelectSecondBondFiducial(citem))
                    {
                        var sbfiducial = t.EndPointParentName;
                        if(sbfiducial != null)
                        {
                            foreach (var indexedentry in clist)
                            {
                                if(!(indexedentry.Item is TestAtPositionEntry entry))
                                {
                                    continue;
                                }
                                // The loop stops at the first entry that refuses the refresh, so
                                // entries handled before it keep their new end point.
                                if(!indexedentry.PrepareAddorRefresh(entry))
                                {
                                    break;//no need to continue
                                }
                                entry.EndPointParentName = sbfiducial;
                                entry.RefreshEndPosition(null, indexedentry);
                                // Recalculates the entry's start and end first, then its parent
                                // container's, so the container sees the refreshed child.
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexedentry);
                                CalculationHelpersForIndexedAutomation.CalculateStartAndEndPositionForContainerItem(indexedentry.Parent);
                            }
                        }
                    }
                }
                else
                {
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxFail(UtilsParentWindowTracking.GetCurrentParent(), Resources.Error_No_Test_At_Position_Commands_Selected);
                }

            }
        }

        /// <summary>
        /// When the multi-selection has any entries, only its `TestImageProcessingEntry` items are
        /// used and the single selection is ignored. So a list containing none of them ends at the
        /// empty check even when `SelectedItem` is one.
        /// </summary>
        void UpdateToolToCameraOffsets()
        {
            if(_editor == null)
            {
                return;
            }
            bool istoolcameraoffsetitemfound = _editor.SelectedItem?.Item is TestImageProcessingEntry;
            // True for any non-empty selection whatever the entry types; filtering by type happens
            // below.
            bool islisttoolcameraoffsetitemfound = _editor.SelectedItems?.Any() == true;
            if (!istoolcameraoffsetitemfound && !islisttoolcameraoffsetitemfound)
            {
                return;
            }
            List<IndexedAutomationEntry> objectstoprocess = new List<IndexedAutomationEntry>();
            if (islisttoolcameraoffsetitemfound)
            {
                objectstoprocess = _editor.SelectedItems.Where(e => e.Item is TestImageProcessingEntry).ToList();
            }
            else
            {
                objectstoprocess.Add(_editor.SelectedItem);
            }
            if (!objectstoprocess.Any())
            {
                return;
            }
            ViewWindowUpdateToolCameraOffsets wizard = new ViewWindowUpdateToolCameraOffsets();
            wizard.DataContext = new ViewModelUpdateToolCameraOffsets(wizard, objectstoprocess);
            // `Show` is non-modal, so this method returns while the wizard is still open.
            wizard.Show();

        }

        void MoveUp()
        {
            Move(IndexedAutomationEntryMoveDirection.Up);
        }

        void MoveDown()
        {
            Move(IndexedAutomationEntryMoveDirection.Down);
        }


        /// <summary>
        /// An Up or Down move follows the entry's own enabled flags; any other direction passes.
        /// </summary>
        bool ValidateMove(IndexedAutomationEntry item, IndexedAutomationEntryMoveDirection direction)
        {
            if (item == null)
            {
                return false;
            }

            if (direction == IndexedAutomationEntryMoveDirection.Up)
            {
                return item.IsMoveUpEnabled;
            }
            return direction != IndexedAutomationEntryMoveDirection.Down || item.IsMoveDownEnabled;
        }

        /// <summary>
        /// Requires a non-null editor; `ValidateMove` only guards against a missing selection.
        /// </summary>
        void Move(IndexedAutomationEntryMoveDirection direction)
        {
            if(!ValidateMove(_editor.SelectedItem, direction))
            {
                return;
            }
            var selectedindexedentry = _editor.SelectedItem;
            // The last element of the index path is the entry's position within its parent. For
            // example, 3 moving Up gives newindex 2, and the entry at 2 becomes 3.
            int oldindex = selectedindexedentry.GetIndex().Last();
            int newindex = oldindex + (direction == IndexedAutomationEntryMoveDirection.Up ? -1 : 1);
            // Captured before reordering, because afterwards position `newindex` holds the moved
            // entry.
            var otherindexentry = _editor.SelectedItem.Parent.ContainerItems[newindex];

            AutomationEntryContainer parent = selectedindexedentry.Item.GetParent();
            AutomationEntry selecteditem = selectedindexedentry.Item;
            // The model list and the wrapper list are reordered with the same indexes, so the two
            // must stay aligned element for element.
            parent.AutomationEntries.RemoveAt(oldindex);
            parent.AutomationEntries.Insert(newindex, selecteditem);

            selectedindexedentry.Parent.ContainerItems.Remove(selectedindexedentry);
            selectedindexedentry.Parent.ContainerItems.Insert(newindex, selectedindexedentry);
            // Both swapped wrappers get their stored index rewritten so index paths match the new
            // order.
            selectedindexedentry.UpdateIndex(newindex);
            otherindexentry.UpdateIndex(oldindex);
            // Reassigned after the remove and insert so the moved entry stays selected.
            _editor.SelectedItem = selectedindexedentry;
            parent.ChildHasChanged();
        }

        void DisableSelectedAutomationEntries()
        {
            DisableOrEnableSelectedAutomationEntries(true);
        }

        void EnableSelectedAutomationEntries()
        {
            DisableOrEnableSelectedAutomationEntries(false);
        }

        void DisableOrEnableSelectedAutomationEntries(bool disable)
        {
            // A missing editor or list gives null, and the `> 0` comparison is then false, so
            // control falls to the single selection.
            int? selectedtemscount = _editor?.SelectedItems?.Count;
            if (selectedtemscount > 0)
            {
                // A non-empty multi-selection is handled alone; `SelectedItem` is not touched in
                // that case.
                foreach(var selecteditem in _editor.SelectedItems)
                {
                    selecteditem.IsDisabled = disable;
                }
                WELRORA.UtilsManaged.Utils.ReportProgress(disable ? $"{selectedtemscount} selected automation entries have been disabled" :
                    $"{selectedtemscount} selected automation entries have been enabled");
            }
            else if (_editor?.SelectedItem != null)
            {
                _editor.SelectedItem.IsDisabled = disable;
                WELRORA.UtilsManaged.Utils.ReportProgress(disable ? $"1 selected automation entry has been disabled" :
                    $"1 selected automation entry have been enabled");
            }

        }


        void TransferAutomationPosition()
        {
            // Without a loaded automation no dialog is shown.
            if (_editor?.Automation == null)
            {
                return;
            }
            var automation = _editor.Automation;

            IList<IndexedAutomationEntry> selectedtransferpositionitems = null;
            if (_editor?.SelectedItems?.Count > 0)
            {
                // Entries without a position are filtered out here. If none remain, the count is 0
                // and no dialog opens.
                selectedtransferpositionitems = _editor.SelectedItems.Where(item => item.Item is IAutomationEntryWithPosition).ToList();
            }
            else if (_editor?.SelectedItem != null)
            {
                // The single selection is not type-checked here; the check in the loop skips it if
                // it has no position.
                selectedtransferpositionitems = new List<IndexedAutomationEntry>();
                selectedtransferpositionitems.Add(_editor.SelectedItem);
            }
            int? nitems = selectedtransferpositionitems?.Count;
            if (nitems > 0)
            {
                ViewModelSetTransferPosition viewModel = new ViewModelSetTransferPosition(nitems.Value);
                ViewWindowSetTransferPosition dlg = new ViewWindowSetTransferPosition() { DataContext = viewModel, Owner = _parent };
                // Modal and owned by the editor window; only an explicit true result applies the
                // transfer.
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    Position transfer = viewModel.TransferPosition;
                    //Save in Application Setting
                    Settings.Default.transferPos_x = transfer.x;
                    Settings.Default.transferPos_y = transfer.y;
                    Settings.Default.transferPos_z = transfer.z;
                    Settings.Default.transferPos_p = transfer.p;
                    Settings.Default.Save();

                    foreach (IndexedAutomationEntry selectedtransverpositionitem in selectedtransferpositionitems)
                    {
                        if (!(selectedtransverpositionitem.Item is IAutomationEntryWithPosition item))
                        {
                            continue;
                        }
                        // Each entry reports whether its position is absolute, and the new
                        // position is written back with the same flag.
                        item.GetPosition(out Position position, out bool useAbsolute);

                        // Relative positions are shifted only when the dialog asks to include
                        // them; entries that use absolute positions are always shifted.
                        if (!useAbsolute)
                        {
                            if (viewModel.IncludeRelativePositions)
                            {
                                Position newPosition = Position.Add(position, transfer);
                                Trace.WriteLine($"For [{selectedtransverpositionitem.Index}] current position is [{position}], relative offset is [{transfer}], calculated position is [{newPosition}]");
                                item.SetPosition(newPosition, useAbsolute);
                            }
                        }
                        else
                        {
                            Position newPosition = Position.Add(position, transfer);
                            Trace.WriteLine($"For [{selectedtransverpositionitem.Index}] current position is [{position}], relative offset is [{transfer}], calculated position is [{newPosition}]");
                            item.SetPosition(newPosition, useAbsolute);
                        }
                    }
                    // nitems counts every entry handed to the dialog, including relative ones left
                    // unchanged when relative positions are excluded.
                    Utils.ReportProgress($"{nitems} selected items have been transfered with relative position [{transfer}], {(viewModel.IncludeRelativePositions ? "relative positions are included" : "relative positions are excluded")}");
                }

            }
        }
        #endregion
    }
}
