/*
 * Lists the result codes of one result-code group, lets the operator pick one as the machine's
 * current code and, in edit mode, insert, delete and reorder codes by drag and drop. The
 * constructor takes the caller's collection or loads every code from the repository, and wraps it
 * in a collection view source whose filter keeps only codes of the group. LoadResultcodes runs on
 * Loaded and after a drop, and fills the ListBox with one item per filtered, key-sorted code, each
 * hosting a UserControlResultcode. It also restores the machine's current code as the selection.
 * The selected code and percentage are written to the shared MachineParameters, and repository
 * changes are saved after a drop and on unload in edit mode.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WELRORA.ResultCodesCore;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigma
{
	/// <summary>
	///     Interaction logic for UserControlResultcodes.xaml
	/// </summary>
	public partial class UserControlResultcodes
	{
		/// <summary>
		/// LoadResultcodes filters and sorts this source, and list items are built from its View in
		/// order, so list position i matches the i-th code of the view;
		/// MachineResultcodeToSelection relies on that match.
		/// </summary>
		private readonly Xceed.Wpf.DataGrid.DataGridCollectionViewSource _dvs_resultcodes = 
			new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
		/// <summary>
		/// Holds either the caller's collection or a new collection of every code in the
		/// repository; the filter narrows it to _rcgr's group, and inserted and deleted codes are
		/// added to or removed from it.
		/// </summary>
		private readonly ObservableCollection<RCOD_Resultcodes> _resultcodes;
		private readonly RCGR_ResultcodeGroups _rcgr;
		private readonly bool _newmeas;
		private readonly bool _edit_mode = true;
		private readonly bool _select_mode = true;
		private readonly ICanAutoGrade _autoGradeControl;
		/// <summary>
		/// Index of the machine's current code in the rebuilt list, -1 when it is not there;
		/// assigning -1 to SelectedIndex clears the selection.
		/// </summary>
		private int selection = -1;
		private Point _startPoint;
		/// <summary>
		/// Set on left button press, checked on mouse move and cleared in the finally block of the
		/// drop handler.
		/// </summary>
		private bool draggingcode;
		private readonly MachineParameters machineParameters;
		private readonly IDataRepository repository;

		public UserControlResultcodes()
		{
			InitializeComponent();
		}

		/// <summary>
		/// edit_mode shows the button panel and allows drops, select_mode makes items focusable and
		/// restores the selection, and newmeas together with ResultcodeNotPreselected clears the
		/// machine's code on load.
		/// </summary>
		public UserControlResultcodes(
			RCGR_ResultcodeGroups rcgr,
			ObservableCollection<RCOD_Resultcodes> resultcodes,
			ICanAutoGrade autogradeControl,
			bool edit_mode,
			bool select_mode,
			bool newmeas)
			: this()
		{
			this.machineParameters = (MachineParameters) Context.GetInstance().MachineParameters;
			this.repository = DataRepository.GetInstance();
			_autoGradeControl = autogradeControl;
			_edit_mode = edit_mode;
			_select_mode = select_mode;
			_newmeas = newmeas;
			_rcgr = rcgr;

			// load items from db
			this._resultcodes = resultcodes;
			// An empty collection counts as missing too, so codes inserted later then go into the
			// new collection and not into the caller's.
			if (_resultcodes == null || _resultcodes.Count == 0)
			{
				this._resultcodes = new ObservableCollection<RCOD_Resultcodes>( repository.GetAllResultcodes());
			}

			this._dvs_resultcodes.Source = _resultcodes;
			DataContext = _rcgr;

			if (edit_mode == false)
				stackButtons.Visibility = Visibility.Collapsed;

			// Runs on every load, so the list is rebuilt each time; the filter removed on unload
			// is attached again by LoadResultcodes.
			Loaded += delegate
				          {
				          	try
				          	{
				          		listResultCodes.AllowDrop = _edit_mode;
				          		LoadResultcodes();
				          	}
				          	catch (Exception exception)
				          	{
				          		Utils.HandleException(exception);
				          	}
				          };

			// Codes edited in place (name, percentage, autograde, action) are saved when the list is left.
			Unloaded += delegate
				            {
				            	_dvs_resultcodes.Filter -= Dvs_resultcodes_Filter;
				            	if (_edit_mode)
				            		repository.SavePendingChanges();
				            };
		}

		/// <summary>
		/// Filter the entries for the current RCGR.
		/// </summary>
		/// <param name="sender">dataview</param>
		/// <param name="e">args</param>
		private void Dvs_resultcodes_Filter(object sender, FilterEventArgs e)
		{
			// Objects of another type, and codes of another group, are rejected; with group number
			// 3 in _rcgr, a code of group 5 is hidden.
			var rcod = e.Item as RCOD_Resultcodes;

			if (rcod != null && rcod.RCOD_ResultcodeGroupNr == _rcgr.RCGR_ResultcodeGroupNr)
				e.Accepted = true;
			else
				e.Accepted = false;
		}
		
		private void LoadResultcodes()
		{
			// Removing before adding leaves exactly one filter handler when this method runs
			// again, after a reload or a drop.
			_dvs_resultcodes.Filter -= Dvs_resultcodes_Filter;
			_dvs_resultcodes.Filter += Dvs_resultcodes_Filter;

			// Clearing first keeps repeated calls from stacking duplicate sort descriptions.
			_dvs_resultcodes.SortDescriptions.Clear();
			_dvs_resultcodes.SortDescriptions.Add(
				new SortDescription()
				{
					Direction = ListSortDirection.Ascending,
					PropertyName = "Key"
				});

			// show no preset result code
			if (_newmeas && machineParameters.ResultcodeNotPreselected)
				machineParameters.ResultCode = null;

			// Items are added directly rather than through ItemsSource, so the old items must go
			// before rebuilding.
			listResultCodes.Items.Clear();

			selection = -1;
			var i = 0;
			if (_dvs_resultcodes.View != null)
				foreach (var resultcode in _dvs_resultcodes.View)
				{
					// Only a code of this group can be preselected; if several match, the last
					// index found is kept.
					if (machineParameters.ResultCode != null)
						if (machineParameters.ResultCode.GroupNr == _rcgr.RCGR_ResultcodeGroupNr && resultcode.Equals(machineParameters.ResultCode))
							selection = i;
					
					var rcod = (RCOD_Resultcodes) resultcode;

					if (rcod != null)
					{
						// Each item carries the code as DataContext; the selection, delete and
						// drop handlers read the code back from there.
						var lbi = new ListBoxItem
						{
							Content = new UserControlResultcode(rcod, _autoGradeControl, _edit_mode),
							DataContext = rcod,
							Focusable = _select_mode
						};

						listResultCodes.Items.Add(lbi);
						i++;
					}
				}

			// Outside select mode the list is left without a restored selection.
			if (_select_mode)
			{
				listResultCodes.SelectedIndex = selection;

				if (listResultCodes.SelectedItem != null)
					listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
			}
		}

		/// <summary>
		/// Select a result code based on number key.
		/// </summary>
		/// <param name="keynr">the number key</param>
		public void SelectResultcodeKey(byte keynr)
		{
			Utils45.LogFunctionCall(this);
			try
			{
				Trace.WriteLine("Grading selected. Show key nr: " + keynr);
				if (_rcgr != null)
				{
					// The repository's index is used directly as the list position; -1 means the
					// group has no code for this key, so a message is shown instead.
					var index = this.repository.GetIndexforGroupNrandKeyNr(_rcgr.RCGR_ResultcodeGroupNr, keynr);
					if (index == -1)
						Utils.MessageBoxImpl.MessageBoxShow(
							Window.GetWindow(this),
							string.Format(CondorSigma.Resources.F2_Grading_with_number_is_not_available_in_the_group, keynr, _rcgr.RCGR_ResultcodeGroupDescription),
							false);
					else
					{
						listResultCodes.SelectedIndex = index;

						if (listResultCodes.SelectedItem != null)
							listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Select the next result code.
		/// </summary>
		public void SelectNextResultcode()
		{
			Utils45.LogFunctionCall(this);
			try
			{
				if (listResultCodes.Items != null)
				{
					var count = listResultCodes.Items.Count;

					// Wraps around: with 4 items, index 3 moves to 0, and with no selection (-1)
					// the first item is selected.
					if (listResultCodes.SelectedIndex + 1 < count)
						listResultCodes.SelectedIndex++;
					else
						listResultCodes.SelectedIndex = 0;

					if (listResultCodes.SelectedItem != null)
						listResultCodes.ScrollIntoView(listResultCodes.SelectedItem);
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Save the selected result code to the machine.
		/// </summary>
		public void SaveSelectionToMachineResultcode(byte? percentage)
		{
			try
			{
				var lbi = listResultCodes.SelectedItem as ListBoxItem;
				if (lbi != null)
				{
					var rcod = lbi.DataContext as RCOD_Resultcodes;
					if (rcod != null)
					{
						Trace.WriteLine(string.Format("Selected result code = '{0}'", rcod));
						machineParameters.ResultCode = rcod;

						// A percentage is kept only for codes that accept one; for other codes it
						// is cleared even when a value is passed.
						if (rcod.RCOD_ResultcodePercentage == false)
							machineParameters.ResultcodePercentage = null;
						else					
							machineParameters.ResultcodePercentage = percentage;
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		/// <summary>
		/// Selects the resultcode of the machine from the view.
		/// </summary>
		public void MachineResultcodeToSelection()
		{
			try
			{
				// Nothing changes when the machine has no code or no code in the view matches; the
				// loop does not stop early, so the last match wins.
				if (machineParameters.ResultCode != null)
				{
					var i = 0;
					foreach (var resultcode in _dvs_resultcodes.View)
					{
						if (machineParameters.ResultCode.GroupNr == _rcgr.RCGR_ResultcodeGroupNr && resultcode.Equals(machineParameters.ResultCode))
							listResultCodes.SelectedIndex = i;
						i++;
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void Insert_Resultcode(object sender, RoutedEventArgs e)
		{
			Utils45.LogFunctionCall(this);
			try
			{
				// The repository creates the new code in this group; it is appended to the end of
				// the list, not at its sorted place, until the list is rebuilt.
				var rcod = this.repository.InsertResultcode(_rcgr.RCGR_ResultcodeGroupNr);

				if (rcod != null)
				{
					this._resultcodes.Add(rcod);

					var lbi = new ListBoxItem
						      	{
						      		Content = new UserControlResultcode(rcod, _autoGradeControl, _edit_mode),
						      		DataContext = rcod,
						      		Focusable = _select_mode
						      	};
						      			
					listResultCodes.Items.Add(lbi);
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void Delete_Resultcode(object sender, RoutedEventArgs e)
		{
			Utils45.LogFunctionCall(this);
			try
			{
				if (listResultCodes.SelectedIndex >= 0)
				{
					var rcod = ((ListBoxItem)listResultCodes.SelectedItem).DataContext as RCOD_Resultcodes;

					if (rcod != null)
					{
						// The confirmation defaults to No; any answer except Yes leaves the code
						// in place.
						if (MessageBoxResult.Yes !=
						    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
						                                        string.Format(CondorSigma.Resources.F1_The_resultcode_will_be_deleted_are_you_sure_etc, rcod.RCOD_ResultcodeDescription),
						                                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No,
						                                        false))
							return;

						// The code is removed from the repository first, then its images on disk,
						// then from the backing collection and the list.
						this.repository.DeleteResultcode(rcod);

						// delete images from disk
						ResultCode.DeleteResultcodeImage(rcod.RCOD_ResultcodeGroupNr, rcod.RCOD_ResultcodeNr);
						this._resultcodes.Remove(rcod);
						listResultCodes.Items.Remove(listResultCodes.SelectedItem);
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void ListResultCodes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// The autograde control's percentage is passed when there is such a control;
				// otherwise null, which clears the machine's percentage.
				SaveSelectionToMachineResultcode(_autoGradeControl != null ? _autoGradeControl.Percentage : null);
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		#region drag & drop to reorganize the resultcodes

		private void ListResultCodes_DragEnter(object sender, DragEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// A drag without the "drag_item" payload, or one whose source is the sender
				// itself, is refused.
				if (!e.Data.GetDataPresent("drag_item") ||
				    sender == e.Source)
				{
					e.Effects = DragDropEffects.None;
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void ListResultCodes_Drop(object sender, DragEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				ListBoxItem lbi = null;
				RCOD_Resultcodes lrcod = null;

				// release drag
				var position = e.GetPosition(listResultCodes);

				// The drop target is the list item under the pointer; without one, or without a
				// code on it, nothing is exchanged.
				lbi = WpfUtils.GetObjectAtPoint<ListBoxItem>(listResultCodes, position) as ListBoxItem;
				if (lbi != null)
				{
					lrcod = lbi.DataContext as RCOD_Resultcodes;
				}

				if (e.Data.GetDataPresent("drag_item"))
				{
					var source = e.Data.GetData("drag_item") as ListBoxItem; // ref to the model

					if (source != null && lbi != null && lrcod != null)
					{
						var srcRCOD = source.DataContext as RCOD_Resultcodes;
						if (srcRCOD != null)
						{
							// The two codes trade numbers: a source with number 2 dropped on
							// number 5 becomes 5 and the target becomes 2.
							var srcIndex = srcRCOD.RCOD_ResultcodeNr;
							var dstIndex = lrcod.RCOD_ResultcodeNr;

							// switch index
							srcRCOD.RCOD_ResultcodeNr = dstIndex;
							lrcod.RCOD_ResultcodeNr = srcIndex;

							// Images are exchanged using the numbers as they are after the swap,
							// and the swap is then saved at once, not left for unload.
							ResultCode.ExchangeResultcodeImages(srcRCOD.RCOD_ResultcodeGroupNr, srcRCOD.RCOD_ResultcodeNr, 
								lrcod.RCOD_ResultcodeGroupNr, lrcod.RCOD_ResultcodeNr);

							// save the change
							this.repository.SavePendingChanges();

							// The two items trade codes, and LoadResultcodes then rebuilds all
							// items from the re-sorted view.
							lbi.DataContext = srcRCOD;
							source.DataContext = lrcod;
							listResultCodes.SelectedItem = lbi;

							LoadResultcodes();
						}
					}
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
			finally
			{
				// Clears the drag flag even when the drop fails, so the next mouse move does not
				// start a drag without a fresh button press.
				draggingcode = false;
			}
		}

		private void ListResultCodes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// get start position
				// Get the current mouse position
				_startPoint = e.GetPosition(null);

				if (_startPoint != null)
				{
					// init drag flag (must press the left mouse button before the drag starts)
					draggingcode = true;
				}
			}
			catch (Exception exception)
			{
				Utils.HandleException(exception);
			}
		}

		private void ListResultCodes_MouseMove(object sender, MouseEventArgs e)
		{
			if (draggingcode)
			{
				var mousePos = e.GetPosition(null);
				var diff = _startPoint - mousePos;

				// Both offsets must exceed the system minimums, so a move that stays within the
				// horizontal minimum does not start a drag however far it goes vertically.
				if (e.LeftButton == MouseButtonState.Pressed
					&& Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
					&& Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					// init drag && move
					var lb = sender as ListBox;

					// The payload is the currently selected item, which the drop handler reads
					// back under the "drag_item" key.
					if (lb.SelectedIndex >= 0)
					{
						var lbi = listResultCodes.Items[lb.SelectedIndex];

						if (lbi != null)
						{
							// param for drop
							var data = new DataObject("drag_item", lbi);
							// DoDragDrop blocks until the drag ends, and the drop handler runs
							// during it.
							DragDrop.DoDragDrop(lb, data, DragDropEffects.Move);
						}
					}
				}
			}
		}
		#endregion
	}
}
