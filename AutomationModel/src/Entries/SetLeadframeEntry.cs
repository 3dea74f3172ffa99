/*
 * Runs its child entries once per selected leadframe magazine slot. PrepareLocations builds the
 * slot list from the sibling UseLeadframeEntry items: slots chosen in a dialog, every magazine
 * slot, fixed slot numbers, or slots passed in by a remote host. GetNrOfRepeats reports the number
 * of repeats, SetCurrentRepeatNr picks the slot for each repeat, and Execute loads that leadframe
 * and stores its start position, which CalculatePosition combines with child positions. Under
 * remote control, GetNrOfRepeats creates the run settings' StripmapToAutomation, which then
 * supplies repeat counts, slot numbers and stripmaps. _slotNr is the shared state:
 * PrepareLocations zeroes it, SetCurrentRepeatNr sets it and flags a change, and Execute reloads
 * only on a change.
 */
namespace AutomationModel.Entries
{
	using AutomationModel.Helpers;
	using AutomationModel.ViewModels;
	using AutomationModel.Views;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using WELRORA.CondorSigma;
	using WELRORA.SharedClasses;
	using WELRORA.SigmaInterfaces;
	using WELRORA.UtilsManaged;
	using WELRORA.UtilsManaged45;
	using WELRORA.Wpf.MVVM;


	[Serializable]
	public class SetLeadframeEntry : AutomationContainerWithNameAndDescription, IAmContainer, IAmContainerReference, IAutomationEntryWithPosition, IRemoteControlledLeadframeLoadEntry, IAutomationEntryWithCellSelection
	{
		public SetLeadframeEntry() {
			CommandType = (byte)ENAutomationCommandTypes.SetLeadframe;
		}

		[System.Xml.Serialization.XmlIgnore]
		public override string TypeName { get { return Resources.SetLeadframe; } }

		[System.Xml.Serialization.XmlIgnore]
		public override bool SupportEditRefresh { get { return false; } }

		/// <summary>
		/// When true, SelectSlotsDuringRun leaves _allowNestedMatrixSelection false, so
		/// GetCurrentCellPostfix can fall back to the base postfix.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool OverruleAndDissalowNestedMatrixSelection { get; set; }

		/// <summary>
		/// Slot numbers visited by the repeats, read by index repeatNr - 1 in SetCurrentRepeatNr;
		/// filled by PrepareLocations, the selection dialog or SetRemotelyControlledSlotNumbers.
		/// </summary>
		private readonly List<int> _selectedSlots = new List<int>();
		/// <summary>
		/// Set only by SetRemotelyControlledSlotNumbers when a sibling is remotely controlled;
		/// PrepareLocations then keeps the host's slots instead of rebuilding them, and Execute
		/// throws if it is missing under remote control.
		/// </summary>
		private bool _slotNumbersPassedFromRemote = false;

		private bool _allowNestedMatrixSelection = false;


		public Position LeadframeStartPosition
		{
			// Each read pushes the position into the container's start position, so anything
			// reading this property also resyncs it.
			get
			{
				SetStartPosition(_leadframeStartPosition);
				return _leadframeStartPosition;
			}
			set
			{
				// A null value counts as an all-zero position; the components are copied into the
				// existing object, so the field reference never changes.
				if (!_leadframeStartPosition.Equals(value ?? new Position()))
				{
					_leadframeStartPosition.x = value?.x ?? 0;
					_leadframeStartPosition.y = value?.y ?? 0;
					_leadframeStartPosition.z = value?.z ?? 0;
					_leadframeStartPosition.p = value?.p ?? 0;
					SetStartPosition(_leadframeStartPosition);
					OnPropertyChanged(GetPropertyName(() => LeadframeStartPosition));
				}
			}
		}
		private int _slotNr = 1; // Setting the default to '1' should prevent problems when loading older automations XML which do not specify the slotnumber

		private bool _processContainer = true;
		private Position _leadframeStartPosition = new Position(); // This position is used in remote control. Add this position if there are items inside this container.

		/// <summary>
		/// Execute returns at once for any slot number of zero or below; PrepareLocations parks
		/// _slotNr here until the first repeat.
		/// </summary>
		private const int slotNrDoNothing = 0;
		/// <summary>
		/// int.MaxValue means no limit; only the first UseLeadframeEntry's MaxNrOfUnitsToTest
		/// applies, and only when its Enforce flag is set.
		/// </summary>
		private int maxNrOfUnitsToTest = int.MaxValue;
		/// <summary>
		/// Example: after PrepareLocations _slotNr is 0, so repeat 1 moving to slot 3 sets this
		/// true; a following repeat that also yields slot 3 leaves it false, so Execute neither
		/// reloads nor asks the host for a new stripmap.
		/// </summary>
		private bool slotnumberchanged;
		/// <summary>
		/// Filled by LoadLeadFrame and kept across repeats, so a repeat on the same slot reuses the
		/// strip id of the loaded strip.
		/// </summary>
		private string currentstripid;

		public override bool ProcessContainer() {
			return _processContainer;
		}

		/// <summary>
		/// To calculate the position for this entry. Only 1 position should be relative, 
		/// this is possible for a chipselectentry (calib from code) or a setleadframe entry (offsetstartposition). 
		/// Automatically a new calibration can be done when moving to another chip. When a new 
		/// setleadframe is done, the offset will be updated.
		/// </summary>
		/// <param name="poswithisrelative"></param>
		/// <param name="fiducialposition"></param>
		/// <param name="calculatedstartpos"></param>
		/// <returns></returns>
		public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative,
			FiducialPosition fiducialposition,
			Position calculatedstartpos) {
			// With a start position, the child's position is combined with it as an absolute
			// (non-relative) offset.
			if (LeadframeStartPosition == null)
			{
				return CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
			}
			PositionWithIsRelative vec = new PositionWithIsRelative(LeadframeStartPosition, false, false);
			return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative, vec, null);
		}

		public override void Execute(IndexedAutomationEntry indexedentry,
			bool useSafeZHeight,
			bool error) {
			// Reset on each execution so a strip skipped in an earlier repeat does not keep later
			// strips' children from running.
			_processContainer = true;

			if (_slotNr <= 0)
			{
				return;
			}

			RunSettings runSettings = GetActiveRunSettings();
			ITester tester = runSettings.Tester;
			bool underRemoteControl = runSettings?.RemoteHostParameters != null;
			Trace.WriteLine($"{nameof(underRemoteControl)}: {underRemoteControl}");

			UseLeadframeEntry useLeadframeEntry = Parent?.AutomationEntries?.OfType<UseLeadframeEntry>().FirstOrDefault();
			// The sibling asks for remotely controlled slots, but no slot numbers arrived from the
			// host.
			if (underRemoteControl &&
				useLeadframeEntry != null &&
				useLeadframeEntry.SlotNr == UseLeadframeEntry.cSlotNrRemotelyControlled &&
				!_slotNumbersPassedFromRemote)
			{
				throw new RunAutomationException("When under remote control, slotnumber(s) should have been passed from the host",
					AutomationApplicationErrors.WhenUnderRemoteControlSlotnumbersShouldHaveBeenPassedFromTheHost);
			}

			bool thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();
			Trace.WriteLine($"{nameof(thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely)}: {thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely}");


			bool underRemoteControlThisAutomationEntryControlsMatrixElements = underRemoteControl && thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely;

			try
			{
				UtilsLogging2.LogChannel2MsgNoTimeStamp(Environment.NewLine);
				UtilsLogging2.LogChannel2($"Loading leadframe from slot number {_slotNr}", GetType(), nameof(Execute));
				SetRunAutomationMessage($"Loading leadframe from slot number {_slotNr}");
				// Only a new slot triggers a load; otherwise the leadframe already on the tester
				// and its start position stay in use.
				if (slotnumberchanged)
				{
					if (underRemoteControl && underRemoteControlThisAutomationEntryControlsMatrixElements)
					{
						// On this path the load result matters: without a leadframe the error is
						// logged, the start position is still read, and the children are skipped.
						bool leadframeAvailable = tester.LoadLeadFrame(_slotNr, underRemoteControlThisAutomationEntryControlsMatrixElements, out currentstripid, runSettings.CancellationToken);
						if (leadframeAvailable==false)
                        {
							UtilsLogging2.LogChannel2("Error geladen leadframedraad!, niet goed instelt in 'NK \\ LeadFrameDraadData.ini or Algemene in instelt in Manualcommand ( laad lead sled).");
						}
		  
						// The start position is the tester's absolute position after loading,
						// start position included.
						LeadframeStartPosition = tester.GetPosition(isRelative: false, includeStartPosition: true);

						Trace.WriteLine($"SetLeadframeEntry, aft LeadframeStartPosition : {LeadframeStartPosition.x}");
						if (!leadframeAvailable)
						{
							_processContainer = false;
						}
						
					}
					else
					{
						// The load result is not checked here; the children run with whatever
						// start position the tester reports.
						tester.LoadLeadFrame(_slotNr, underRemoteControlThisAutomationEntryControlsMatrixElements, out currentstripid, runSettings.CancellationToken);
						LeadframeStartPosition = tester.GetPosition(isRelative: false, includeStartPosition: true);
					}
				}

				if (underRemoteControl)
				{
					if (underRemoteControlThisAutomationEntryControlsMatrixElements)
					{
						// Without a strip id the host cannot supply a stripmap, so the failure is
						// reported to the host before throwing.
						if (string.IsNullOrEmpty(currentstripid))
						{
							runSettings?.RemoteHost?.ReportStripIdFail();
							throw new CannotGetBarcodeFromSubstrateException($"stripId required, invalid for strip in slot nr {_slotNr}", SubstrateLoadingErrors.AskedBarcodeForAStrip);
						}

						// A newly loaded strip is looked up at the host by its id; the same strip
						// reuses the stripmap the mapping already holds for the current slot.
						IStripmapData stripmapData = slotnumberchanged
							? tester.GetStripmapFromRemote(currentstripid)
							: runSettings.StripmapToAutomation.StripmapDataForSlotNr();
						Trace.WriteLine($"{nameof(stripmapData)} = {stripmapData}");
						if (stripmapData == null)
						{
							Trace.WriteLine($"Nothing to be tested for leadframe in slot {_slotNr} (stripId = '{currentstripid}')");
							// A null stripmap means the host wants nothing tested on this strip;
							// the children are skipped and no stripmap is set.
							_processContainer = false;
							return;
						}

						runSettings.StripmapToAutomation.SetStripmapForSlotnumber(stripmapData);
					}
					else
					{
						// When the host does not define the matrix elements, a stripmap sized from
						// the matrix rows and columns is built, if the mapping can give them.
						Tuple<int, int> rowsAndCols = runSettings.StripmapToAutomation.StripmapRowsColsFromMatrix();
						if (rowsAndCols != null)
						{
							IStripmapData stripmapData = tester.GetStripmapForNrRowsAndNrCols(rowsAndCols.Item1, rowsAndCols.Item2);
							// Stripmap setup should fully done for stripmapToAutomation
							runSettings.StripmapToAutomation.SetStripmapForSlotnumber(stripmapData);
						}
					}
				}
			}
			catch (WELRORAApplicationException ex)
			{
				// Only an empty magazine slot is handled here with an unload; every exception is
				// still rethrown to the caller.
				if (ExceptionMayBeSwallowedToContinueWithNextLeadframe(ex))
				{
					Utils.HandleExpectedException(ex, true);
					UnloadLeadframe(runSettings);
				}

				throw;
			}

		}

		private bool ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely()
		{
			return GetAutomation().RemoteHostDefinesMatrixElementsToTest();
		}

		/// <summary>
		/// Unload errors are handled here and not thrown, so the exception rethrown by Execute
		/// stays the original one.
		/// </summary>
		private void UnloadLeadframe(RunSettings runSettings)
		{
			try
			{
				runSettings.Tester.UnloadLeadFrame(runSettings.CancellationToken);
			}
			catch (Exception e)
			{
				Utils.HandleException(e);
			}
		}

		public override string ToString() {
			return $"Set leadframe entry, Lead frame start position: {EasyAutomationPosition()}";
		}
		// IEntryWithPosition
		public void GetPosition(out Position position, out bool isrelative) {
			// The position always comes from the tester, so it is reported as absolute, and the
			// setters below ignore their input.
			position = LeadframeStartPosition;
			isrelative = false;
		}

		// IEntryWithPosition
		public void SetIsRelative(bool isrelative) {
			return;
		}

		// IEntryWithPosition
		public bool CanCalculatePosition() {
			return false;
		}

		// IEntryWithPosition
		public void SetPosition(Position position, bool isrelative) {
			return;
		}

		// IContainer inheritance
		public bool IsContainer() {
			return true;
		}

		// IAmContainer inheritance
		public AutomationEntryContainer GetContainer() {
			return this; // inherits from AutomationEntryContainer
		}

		// IContainer inheritance
		public bool IsFiducial() {
			return false;
		}

		// IContainer inheritance
		public bool SupportsAdd() {
			return true;
		}

		// IContainer inheritance
		public void PrepareContainer(Position pos) {
			// The passed position is ignored; the container always starts at the loaded
			// leadframe's position.
			SetStartPosition(LeadframeStartPosition);
		}

		public override int GetNrOfRepeats() {
			// Without remote control, one repeat runs per selected slot, for example 3 repeats for
			// slots 2, 5 and 7.
			int nrOfRepeats = _selectedSlots.Count;
			RunSettings runSettings = GetActiveRunSettings();
			if (runSettings?.RemoteHostParameters != null)
			{
				//when we are remote controlled.
				ITester tester = GetTester();

				var thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();

				UseLeadframeEntry useLeadframeEntry = Parent.AutomationEntries.OfType<UseLeadframeEntry>().FirstOrDefault();
				var stripmapToAutomation = runSettings.StripmapToAutomation;
				// The mapping is built only once per run settings; later calls reuse it and only
				// read its repeat count.
				if (stripmapToAutomation == null)
				{
					stripmapToAutomation = new StripmapToAutomationMapping();
					IndexedAutomation indexedAutomation = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
					maxNrOfUnitsToTest = useLeadframeEntry.EnforceMaxNrOfUnitsToTest ? useLeadframeEntry.MaxNrOfUnitsToTest : int.MaxValue;
					bool useMagazineBasedBookkeeping = useLeadframeEntry.UseMagazineBasedBookkeeping;
					// If the host defines the matrix elements, all bincode priorities are passed;
					// otherwise only the first one.
					List<char> bincodes = thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely
						? tester.GetBincodePriorities()
						: new List<char>() { tester.GetBincodePriorities().FirstOrDefault() };//default first one only
					int currentMatrixElementSelectionNumber = thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely ? UseLeadframeEntry.cSlotNrRemotelyControlled : UseLeadframeEntry.cSlotNrSelectDuringRun;
					switch (useLeadframeEntry.SlotNr)
					{
						case UseLeadframeEntry.cSlotNrRemotelyControlled:
						case UseLeadframeEntry.cSlotNrSelectDuringRun:
							stripmapToAutomation.Initialize(indexedAutomation, _selectedSlots, bincodes, tester.GetTestedBincode(), tester.GetSkippedBincode(), maxNrOfUnitsToTest, useMagazineBasedBookkeeping, currentMatrixElementSelectionNumber);
							break;

						// Assumes the magazine is full: slots 1 to N, where N is the tester's
						// reported leadframe count.
						case UseLeadframeEntry.cSlotNrAllMagazineSlots:
							var assumedSelectedSlots = new List<int>();
							int nrLeadframesInMagazine = GetTester().GetNumberOfLeadframesInMagazine();
							for (int i = 1; i <= nrLeadframesInMagazine; i++)
							{
								assumedSelectedSlots.Add(i);
							}
							stripmapToAutomation.Initialize(indexedAutomation, assumedSelectedSlots, bincodes, tester.GetTestedBincode(), tester.GetSkippedBincode(), maxNrOfUnitsToTest, useMagazineBasedBookkeeping, currentMatrixElementSelectionNumber);
							break;

						// For SlotNr -3 the mapping is stored without being initialised.
						case -3:
							break;

						default:
							// Collects the SlotNr of every UseLeadframeEntry sibling, not only the
							// first one.
							List<int> selectedSlots = new List<int>();
							foreach (var leadframeEntry in Parent.AutomationEntries.OfType<UseLeadframeEntry>())
							{
								selectedSlots.Add(leadframeEntry.SlotNr);
							}
							stripmapToAutomation.Initialize(indexedAutomation, selectedSlots, bincodes, tester.GetTestedBincode(), tester.GetSkippedBincode(), maxNrOfUnitsToTest, useMagazineBasedBookkeeping, currentMatrixElementSelectionNumber);
							break;
					}

					runSettings.StripmapToAutomation = stripmapToAutomation;
				}

				if (stripmapToAutomation != null && thisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely)
				{
					nrOfRepeats = stripmapToAutomation.GetNrRepeats();
				}
			}

			SetRunAutomationMessage($"Get number of repeats: {nrOfRepeats}");
			return nrOfRepeats;
		}

		public override bool EndRepeatingExecution() {
			StripmapToAutomationMapping stripmapToAutomation = GetActiveRunSettings()?.StripmapToAutomation;
			// Without a mapping, repeating never ends early.
			return stripmapToAutomation?.CheckCount() ?? false;
		}

		public override int GetNrOfExecutions() {
			// Example: 4 slots and 2 executions per child pass give 8.
			return GetNrOfRepeats() * base.GetNrOfExecutions(); //when this automation entry controls matrix elements, stacking does not work
		}

		/// <summary>
		/// repeatNr is 1-based. Example: with _selectedSlots [2, 5, 7] and no host-defined matrix
		/// elements, repeat 2 selects slot 5. When the host defines the elements, the mapping
		/// decides the slot.
		/// </summary>
		public virtual string SetCurrentRepeatNr(int repeatNr) {
			slotnumberchanged = false;
			int prevslotnr = _slotNr;
			StripmapToAutomationMapping stripmapToAutomation = GetActiveRunSettings()?.StripmapToAutomation;
			bool thisEntryControlsMatrixElements = ThisLeadframeEntryContainsMatrixElementsThatWillBeSetRemotely();
			if (stripmapToAutomation == null || !thisEntryControlsMatrixElements)
			{
				_slotNr = _selectedSlots[repeatNr - 1];
			}
			else
			{
				_slotNr = stripmapToAutomation.SetCurrentRepeatNr(repeatNr);
			}

			if (prevslotnr != _slotNr)
			{
				slotnumberchanged = true;
			}

			SetRunAutomationMessage($"Repeat number {repeatNr}, prepared leadframe slot number for {_slotNr}, slot number changed required '{slotnumberchanged}'");
			return null;
		}
		public void ResetRepeatNr() {
			GetActiveRunSettings()?.StripmapToAutomation?.Reset();
		}

		public void SetCurrentActiveCell(int x, int y) {
			// Selection from leadframe magazine view: x = 0, y = position in magazine
			_slotNr = GetTester().GetNumberOfLeadframesInMagazine() - y;
		}

		public override string GetCurrentCellPostfix() {

			UseLeadframeEntry useLeadframeEntry = Parent.AutomationEntries.OfType<UseLeadframeEntry>().FirstOrDefault();
			// Returns only the parent postfix when the sibling's SlotNr is at least
			// cSlotNrSelectDuringRun and nested matrix selection is not allowed.
			if (useLeadframeEntry != null && useLeadframeEntry.SlotNr >= UseLeadframeEntry.cSlotNrSelectDuringRun && !_allowNestedMatrixSelection)
			{
				return base.GetCurrentCellPostfix();
			}

			// Before the first repeat, the first selected slot is used, or 0 for an empty list.
			// Example: parent postfix "" and slot 3 give "o:0c:0r:3".
			int slot = _slotNr <= 0 ? _selectedSlots.FirstOrDefault() : _slotNr;
			var parentPostfix = base.GetCurrentCellPostfix();
			return $"{parentPostfix}o:0c:0r:{slot}";
		}

		public override string GetCurrentCellAndMatrixPostfix() {
			// Always appends the slot. Example: slot 4 adds "Leadframe|0|4|" after the parent's
			// postfix.
			int slot = _slotNr <= 0 ? _selectedSlots.FirstOrDefault() : _slotNr;
			var parentPostfix = base.GetCurrentCellAndMatrixPostfix();
			return $"{parentPostfix}Leadframe|0|{slot}|";
		}

		public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex) {
			if (ex is LeadframeMagazineSlotEmptyException)
			{
				return true;
			}
			return false;
		}

		public override List<MatrixLocation> PrepareLocations(bool onlyMatrices = false) {
			_allowNestedMatrixSelection = false;

			IEnumerable<UseLeadframeEntry> useLeadframeEntries = Parent.AutomationEntries.OfType<UseLeadframeEntry>();
			UseLeadframeEntry first = useLeadframeEntries.FirstOrDefault();
			// Relies on at least one UseLeadframeEntry sibling being present.
			maxNrOfUnitsToTest = first.EnforceMaxNrOfUnitsToTest ? first.MaxNrOfUnitsToTest : int.MaxValue;

			// The host's slots are not cleared; the dialog opens only if the indexed automation
			// yields matrices for cSlotNrSelectDuringRun.
			if (_slotNumbersPassedFromRemote)
			{
				IndexedAutomation automation = ViewModelAutomationCommands.Instance.GetIndexedAutomation();
				if (automation != null)
				{
					Dictionary<int, IndexedAutomationEntry> dict = IndexedAutomationHelpers.MatricesFromIndexedAutomation(automation, UseLeadframeEntry.cSlotNrSelectDuringRun);
					if (dict != null && dict.Count > 0)
					{
						UseLeadframeEntry entry = useLeadframeEntries.FirstOrDefault(e => e.SlotNr == UseLeadframeEntry.cSlotNrRemotelyControlled);
						SelectSlotsDuringRun(entry);
					}
				}
			}
			else
			{
				// Priority: a select-during-run sibling wins over an all-slots sibling, and both
				// win over fixed slot numbers.
				_selectedSlots.Clear();
				if (useLeadframeEntries.Any(e => e.SlotNr == UseLeadframeEntry.cSlotNrSelectDuringRun))
				{
					UseLeadframeEntry entry = useLeadframeEntries.FirstOrDefault(e => e.SlotNr == UseLeadframeEntry.cSlotNrSelectDuringRun);
					SelectSlotsDuringRun(entry);
				}
				else if (useLeadframeEntries.Any(e => e.SlotNr == UseLeadframeEntry.cSlotNrAllMagazineSlots))
				{
					AddAllSlots();
				}
				else
				{
					foreach (var entry in useLeadframeEntries)
					{
						AddSelectedSlot(entry.SlotNr);
					}
				}
			}
			_slotNr = slotNrDoNothing; //value will be prepared in SetCurrentRepeatNr
			return base.PrepareLocations(onlyMatrices);
		}

		private void SelectSlotsDuringRun(UseLeadframeEntry useLeadframeEntry) {
			_allowNestedMatrixSelection = true;

			if (OverruleAndDissalowNestedMatrixSelection)
			{
				_allowNestedMatrixSelection = false;
			}

			// The magazine count is read before switching to the UI thread, where the modal dialog
			// runs.
			int nrLeadframesInMagazine = GetTester().GetNumberOfLeadframesInMagazine();
			WpfControlExtensions.Invoke(() => {
				try
				{
					ViewModelMatrixSelector dialog = new ViewModelMatrixSelector();
					dialog.SetupLeadframeEntry(this, useLeadframeEntry, nrLeadframesInMagazine, _selectedSlots);
					UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowMatrixSelection { DataContext = dialog });
					// Cancelling the dialog raises an operator cancel, which is passed on to the
					// caller to stop the run.
					if (!dialog.Confirmed)
					{
						// This exception passes the filter below and leaves the invoke; other
						// dialog errors are handled and not rethrown, and the run goes on with the
						// current slot list.
						throw new RunAutomationException("Leadframe selection was canceled.", AutomationApplicationErrors.OperatorCancelRequested);
					}
				}
				catch (Exception ex) when (!(ex is RunAutomationException))
				{
					Utils.HandleException(ex);
				}
			});
		}

		private void AddAllSlots() {
			// The magazine count is queried again on each pass through the loop.
			for (int i = 1; i <= GetTester().GetNumberOfLeadframesInMagazine(); i++)
			{
				AddSelectedSlot(i);
			}
		}

		internal void AddSelectedSlot(int slot) {
			// Keeps each slot only once, so repeated fixed slot numbers still give one repeat
			// each.
			if (!_selectedSlots.Contains(slot))
			{
				_selectedSlots.Add(slot);
			}
		}

		public void SetRemotelyControlledSlotNumbers(IEnumerable<int> slotNumbers)
		{
			// The old slots are cleared first; if no sibling is remotely controlled, the passed
			// numbers are dropped and the list stays empty.
			_slotNumbersPassedFromRemote = false;
			_selectedSlots.Clear();
			List<UseLeadframeEntry> useLeadframeEntries = Parent?.AutomationEntries?.OfType<UseLeadframeEntry>().ToList();
			if (useLeadframeEntries != null && useLeadframeEntries.Count > 0)
			{
				if (useLeadframeEntries.Exists(u => u.SlotNr == UseLeadframeEntry.cSlotNrRemotelyControlled))
				{
					Utils45.LogFunctionCall("slotNumbers: " + string.Join(", ", slotNumbers), nameof(SetRemotelyControlledSlotNumbers));
					_slotNumbersPassedFromRemote = true;
					// Host slot numbers are added as given, in their order.
					_selectedSlots.AddRange(slotNumbers);
				}
			}
		}
	}
}
