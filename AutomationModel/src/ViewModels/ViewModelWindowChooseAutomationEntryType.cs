/*
 * Builds a fresh entry for each offered type at construction and passes it through Item, which
 * pairs it with its tooltip and shown name. The view binds SelectedItem, and on OK,
 * ConfirmSelection completes the chosen entry, sometimes through a nested pattern or fiducial
 * dialog, then writes it to the static _selectedEntry. That field is static and cleared by the
 * constructor, so the caller must construct, show the dialog and then call GetSelectedEntryType.
 * Creating another instance before reading loses the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AutomationModel.Entries;
using AutomationModel.Views;
using WELRORA.BridgeInterfaces;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Lists the automation entry types that can be added to a container. The chosen entry is kept
    /// in a static field, so the caller reads it with GetSelectedEntryType after the dialog closed.
    /// </summary>
    public class ViewModelWindowChooseAutomationEntryType : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Static like the fiducial dialog's result; reset on each construction.
        /// </summary>
        private static AutomationEntry _selectedEntry;

        /// <summary>
        /// The container that receives the entries. ConfirmSelection adds new patterns and
        /// registers names in it, while the constructor uses it, when not null, only to pick the
        /// next free fiducial and matrix names.
        /// </summary>
        private readonly AutomationEntryContainer _parent;
        /// <summary>
        /// The bound list selection. ConfirmSelection reads both its NewEntry and its
        /// EntryTypeName.
        /// </summary>
        private AutomationEntryWithTypeName _selectedItem;

        /// <summary>
        /// The test image processing entry needs a wire detection, so it is offered only when one
        /// is given.
        /// </summary>
        public ViewModelWindowChooseAutomationEntryType(AutomationEntryContainer parent, IWireDetect wireDetect)
        {
            _parent = parent;
            // Clearing the field here means a dialog closed without a confirmed choice makes
            // GetSelectedEntryType return null instead of an earlier dialog's entry.
            _selectedEntry = null;

            // Every entry is created anew for each dialog, and the confirmed one is stored as the
            // same object. The two PatternReference items differ only in their shown names and
            // tooltips.
            var entries = new List<AutomationEntryWithTypeName>
            {
                Item(new MoveEntry(), Resources.Move_tooltip),
                Item(new MoveWithOffsetEntry(), Resources.Move_with_offset_tooltip),
                Item(new OffsetEntry(), Resources.Set_offset_tooltip),
                Item(new TestEntry(), Resources.Test_tooltip),
                Item(new TestAtPositionEntry(true), Resources.Test_at_position_tooltip),
                Item(new DetectSurfaceEntry(), Resources.Detect_surface_tooltip),
                Item(new LowerLimitEntry(), Resources.Lower_limit_tooltip),
                Item(new ClearLowerLimitEntry(), Resources.Clear_lower_limit_tooltip),
                Item(new SetSampleDefinitionEntry(), null),
                Item(new NewSampleEntry(), null),
                Item(new CloseSampleEntry(), null),
                Item(new ResetMethodEntry(), Resources.Reset_method_tooltip),
                Item(new TakePictureEntry(), Resources.TakePicture_Tooltip),
                Item(new SetFiducialEntry { Name = parent?.GetNextAvailableName("Fiducial") }, Resources.Set_fiducial_tooltip),
                Item(new UseFiducialEntry(), Resources.Use_fiducial_tooltip),
                Item(new ExecuteCombinedFiducialsEntry(), Resources.ExecuteCombinedFiducials_tooltip),
                Item(new PatternReference(), Resources.Pattern_tooltip, Resources.Pattern),
                Item(new PatternReference(), Resources.Repeat_pattern_tooltip, Resources.Repeat_pattern),
                Item(new MatrixEntry { Name = parent?.GetNextAvailableName("Matrix") }, Resources.Define_matrix_tooltip),
                Item(new MatrixElementEntry(), Resources.Use_matrix_element_tooltip),
                Item(new AskMatrixLocationsEntry(), Resources.Ask_matrix_locations_tooltip),
                Item(new SensorEntry(), Resources.Sensor_tooltip, Resources.Sensor),
                Item(new VacuumEntry(), Resources.Vacuum_tooltip),
                Item(new OutputEntry(), Resources.Output_tooltip),
                Item(new SetDigitalIOEntry(), Resources.Set_digital_output_tooltip),
                Item(new NullEntry(), Resources.Null_tooltip),
                Item(new OpenTweezerEntry(), Resources.Open_tweezer_tooltip),
                Item(new CloseTweezerEntry(), Resources.Close_tweezer_tooltip),
                Item(new WaitEntry(), Resources.Wait_tooltip),
                Item(new ControlLightSourcesEntry(), Resources.Control_light_sources_tooltip),
                Item(new CameraSettingsEntry(), Resources.Camera_photo_video_tooltip),
                Item(new CommentEntry(), Resources.Comment_tooltip),
                Item(new AutoHookEntry(), Resources.Autohook_tooltip),
                Item(new RotationTableEntry(), Resources.Rotation_table_tooltip),
                Item(new HeatedCleanerEntry(), null),
                Item(new LeadframeLoadEntry(), Resources.Load_leadframe_tooltip),
                Item(new LeadframeLoadMultipleEntry(), null),
                Item(new LeadframeLoadRemoteEntry(), null),
                Item(new LeadframeUnloadEntry(), Resources.Unload_leadframe_tooltip),
                Item(new LeadframeSelectLeadframeType(), Resources.Leadframe_type_tooltip),
                Item(new LeadframeClampUnclampEntry(), Resources.Leadframe_clamp_tooltip),
                Item(new LeadframeIndexEntry(), Resources.Leadframe_index_tooltip),
                Item(new LeadframeToIndexEntry(), Resources.Goto_leadframe_index_tooltip),
                Item(new UseLeadframeIndex(), Resources.Use_Leadframe_Index_tooltip),
                Item(new SetLeadframeEntry(), Resources.SetLeadframeTooltip),
                Item(new UseLeadframeEntry(), Resources.UseLeadframeTooltip),
                Item(new FeedLeadframeMagazine(), Resources.FeedMagazineTooltip),
                Item(new DischargeLeadframeMagazine(), Resources.DischargeMagazineTooltip),
                Item(new ChangeLeadframeMagazine(), Resources.Change_Magazine_tooltip),
            };

            if (wireDetect != null)
            {
                // Index 5 puts it right after the test at position item, since Move, Move with
                // offset, Offset, Test and Test at position hold 0 to 4. Detect surface and every
                // item after it move down by one.
                entries.Insert(5, Item(new TestImageProcessingEntry(true), Resources.Test_image_processing_tooltip));
            }

            EntryTypes = entries;
        }

        /// <summary>
        /// The entry types offered, each with a fresh entry to add.
        /// </summary>
        public List<AutomationEntryWithTypeName> EntryTypes { get; }

        public AutomationEntryWithTypeName SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; OnPropertyChanged("SelectedItem"); }
        }

        /// <summary>
        /// The entry chosen in the last dialog, or null when it was cancelled.
        /// </summary>
        public static AutomationEntry GetSelectedEntryType()
        {
            // Meaningful only after ConfirmSelection returned true on the latest instance, because
            // any later construction resets it to null.
            return _selectedEntry;
        }

        /// <summary>
        /// Confirms the selected type. Patterns and fiducial links first ask which pattern or
        /// fiducial to use; false means nothing was chosen and the dialog should stay open.
        /// </summary>
        public bool ConfirmSelection(Window owner)
        {
            // With no selection, entry is null, no branch matches, _selectedEntry becomes null and
            // the method returns false.
            var entry = SelectedItem?.NewEntry;
            if (entry is PatternReference reference)
            {
                // The item's shown name, Pattern or Repeat pattern, is passed to the pattern
                // dialog.
                var viewmodel = new ViewModelCreateChoosePattern(_parent, SelectedItem.EntryTypeName);
                var view = new ViewWindowCreateOrChoosePattern(viewmodel) { Owner = owner };
                // Any result other than an explicit true, including closing the window, keeps the
                // type dialog open without a result.
                if (view.ShowDialog() != true)
                {
                    return false;
                }
                var pattern = viewmodel.GetSelectedEntry();
                if (pattern == null)
                {
                    return false;
                }
                // A new pattern is defined in the container; an existing one is only referred to.
                if (!_parent.PatternEntries.Contains(pattern) && _parent.GetPattern(pattern.Name) == null)
                {
                    // A pattern counts as new only when neither the same object nor a pattern of
                    // that name is already in the container. SetParent runs before the pattern
                    // joins PatternEntries, and its name is then recorded as known.
                    pattern.SetParent(_parent);
                    _parent.PatternEntries.Add(pattern);
                    _parent.AddNameToKnownNames(pattern.Name);
                }
                // New and existing patterns both reach this line, so the reference always takes
                // the chosen pattern's name.
                reference.Name = pattern.Name;
            }
            else if (entry is UseFiducialEntry fiduciallink)
            {
                var view = new WindowCreateOrSelectFiducial(owner, _parent);
                // The ShowDialog result is ignored. The fiducial window reports through its static
                // SelectionConfirmed and SelectedFiducial, which are read as soon as it closes.
                view.ShowDialog();
                if (!WindowCreateOrSelectFiducial.SelectionConfirmed)
                {
                    return false;
                }
                fiduciallink.Name = WindowCreateOrSelectFiducial.SelectedFiducial;
            }
            else if (entry is SetFiducialEntry fiducial)
            {
                // The default fiducial and matrix names were drawn at construction but are
                // registered only here, so offered types that are not chosen reserve no name.
                _parent.AddNameToKnownNames(fiducial.Name);
            }
            else if (entry is MatrixEntry matrix)
            {
                _parent.AddNameToKnownNames(matrix.Name);
            }

            // Only reached when every nested dialog succeeded, because failures return early
            // above.
            _selectedEntry = entry;
            return entry != null;
        }

        /// <summary>
        /// The shown name defaults to the entry's own type name.
        /// </summary>
        private static AutomationEntryWithTypeName Item(AutomationEntry entry, string tooltip, string name = null)
        {
            // A null name falls back to the entry's TypeName. Only the two pattern items and the
            // sensor item pass their own name.
            return new AutomationEntryWithTypeName { NewEntry = entry, EntryTypeTooltip = tooltip, EntryTypeName = name ?? entry.TypeName };
        }
    }
}
