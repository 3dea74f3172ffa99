using AutomationModel.Helpers;
using AutomationModel.Models;
using AutomationModel.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.WpfControlExtensions;

namespace AutomationModel.Entries
{
	public class IndexedAutomation : IndexedAutomationEntryContainer
	{
		// Fields.
		private int _currentProgressIndex;
		private int _maxProgressIndex;
		private static int _progressIndex;
		private bool _disposed = false;

		// Properties.
		public int CurrentProgressIndex
		{
			get
			{
				return _currentProgressIndex;
			}
			set
			{
				if (_currentProgressIndex != value)
				{
					_currentProgressIndex = value;
					OnPropertyChanged("CurrentProgressIndex");
				}
			}
		}
		public int MaxProgressIndex
		{
			get
			{
				return _maxProgressIndex;
			}
			set
			{
				if (_maxProgressIndex != value)
				{
					_maxProgressIndex = value;
					OnPropertyChanged("MaxProgressIndex");
				}
			}
		}
		public string AutomationStartIndex { get; set; }

		// Constructors.
		public IndexedAutomation(Automation automation)
				: base(0, 0, automation)
		{
		}

		#region Test and Characterization Mode Pause Button Event Handlers

		private void HandlePauseRequest(object sender, EventArgs e)
		{
			if (Item is Automation automation)
			{
				Trace.WriteLine("IndexedAutomation, handling PauseRequest event, wait for pause now.");
				automation.ShouldPause = true;
				automation.OperatorActionRequiredToResume = true;
			}
			else
			{
				Trace.WriteLine("IndexedAutomation, handling PauseRequest event, automation reference == null.");
			}
		}

		private void HandleResumeRequest(object sender, EventArgs e)
		{
			if (!(Item is Automation automation))
			{
				Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, automation reference == null.");
				return;
			}

			// A pause from HandlePauseRequest sets OperatorActionRequiredToResume, so an automatic
			// resume is ignored unless the automation is waiting on operator confirmation.
			if (automation.OperatorActionRequiredToResume && !automation.WaitingOnOperatorConfirmation)
			{
				Trace.WriteLine($"IndexedAutomation, handling automatic ResumeRequest event, ignored - operator action required to resume.");
				return;
			}

			// Resuming only clears ShouldPause; the pause flag stays set while the machine is not
			// ready to move.
			if (automation.MachineReadyToMove())
			{
				Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, trigger resume now.");
				automation.ShouldPause = false;
			}
			else
			{
				Trace.WriteLine("IndexedAutomation, handling automatic ResumeRequest event, denied - machine is not ready to move.");
			}
		}

		#endregion Test and Characterization Mode Pause Button Event Handlers

		#region Overriden From IndexedAutomationEntry

		/// <summary>Cleans up the image processing windows, calls <see cref="IndexedAutomationEntry.ExecuteImageProcessing(bool, bool, bool, bool)"/> and updates the fiducial state of all containers.</summary>
		/// <param name="useSafeZHeight">Indicates whether a safe Z height must be used during image processing. Typically will be true during realtime operations and false in test/setup mode.</param>
		/// <param name="includeSubContainers">Determines whether sub containers are image processed or just the main automation.</param>
		/// <param name="preparelocations">Passed on to the base implementation.</param>
		/// <param name="includetestimageprocessing">Passed on to the base implementation.</param>
		public override void ExecuteImageProcessing(bool useSafeZHeight, bool includeSubContainers, bool preparelocations = false, bool includetestimageprocessing = true)
		{
			RunSettings rs = (Item as AutomationEntryContainer).GetActiveRunSettings();
			rs.CleanupFiducialMonitorWindow();
			rs.CleanupImageProcessWindow();
			
			base.ExecuteImageProcessing(useSafeZHeight, includeSubContainers, preparelocations, includetestimageprocessing);
			FindFiducialHelpers.UpdateFiducialOKForAllContainers(this);
		}

		/// <summary>Executes the actual <see cref="Automation"/> top node and properly updates the <see cref="IndexedAutomation"/> object and the tester accordingly.</summary>
		/// <param name="useSafeZHeight">true to use a safe Z height while executing the automation (typically true during realtime operation and false otherwise).</param>
		public override void Execute(bool useSafeZHeight)
		{
			StartExecute();
			FindFiducialHelpers.ClearFiducialOKForAllContainers(this, null);

			string allUnitFailedErrorMessage = null;
			if (!(Item is Automation automation))
			{
				return;
			}
			RunSettings rs = automation.ActiveRunSettings;
			ITester tester = automation.GetTester();

			#region Tester Setup
			// Ensure that edit mode is unlimited until the stagemap is loaded and ready.
			JoystickEditMode oldEditMode = rs.EditMode;
			rs.EditMode = JoystickEditMode.Unlimited;

			if (tester != null)
			{				
				// Remove (if not already removed) and then add PauseRequest/ResumeRequest event handlers for this running automation.
				tester.PauseRequested -= HandlePauseRequest;
				tester.ResumeRequested -= HandleResumeRequest;
				tester.PauseRequested += HandlePauseRequest;
				tester.ResumeRequested += HandleResumeRequest;

				tester.MaxProgressIndex = MaxProgressIndex;
				tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Productive);

				#region Tool Counters

				if (!rs.SkipTestMode)
				{
					// Verify that tool counters will not be exceeded when considering all possible image processing Retry Groups

					var toolCountersErrorData = ToolCounterHelpers.VerifyToolCountersBeforeRun(tester, this, rs);

					if (toolCountersErrorData != null)
					{
						if (!String.IsNullOrEmpty(toolCountersErrorData.Item1))
						{
							// Without a user, or below Operator level, a tool counter error always
							// cancels the run; from Operator level up the user may choose to
							// continue.
							if (rs.CurrentUser == null || rs.CurrentUser.OperatorLevel < User.OperatorLevels.Operator)
							{
								Utils.MessageBoxImpl.MessageBoxShow(toolCountersErrorData.Item1 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_AutomationCanceled, Resources.ToolCounterError_Title, MessageBoxButton.OK);
								// These early returns come before the try block, so EditMode, the
								// tester state and the pause/resume handlers are restored here.
								rs.EditMode = oldEditMode;
								tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Idle);
								tester.PauseRequested -= HandlePauseRequest;
								tester.ResumeRequested -= HandleResumeRequest;
								return;
							}
							
							var result = Utils.MessageBoxImpl.MessageBoxShow(toolCountersErrorData.Item1 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_YesToContinueNoToCancel, Resources.ToolCounterError_Title, MessageBoxButton.YesNo);
							if (result == MessageBoxResult.No)
							{
								rs.EditMode = oldEditMode;
								tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Idle);
								tester.PauseRequested -= HandlePauseRequest;
								tester.ResumeRequested -= HandleResumeRequest;
								return;
							}
						}						
						else if (!String.IsNullOrEmpty(toolCountersErrorData.Item2))
						{							
							Utils.MessageBoxImpl.MessageBoxShow(toolCountersErrorData.Item2 + Environment.NewLine + Environment.NewLine + Resources.ToolCounterError_WarningText, Resources.ToolCounterError_WarningTitle, MessageBoxButton.OK);
						}
					}
				}

				#endregion Tool Counters
			}
			#endregion Tester Setup

			try
			{
				CheckAutomation();
				CurrentProgressIndex = 0;
				// Distinct gives an initial count of unique entries; Automation_EntryExecuted
				// replaces it with GetNrOfExecutions once entries start reporting.
				MaxProgressIndex = GetAutomationEntries().Distinct().Count();
				// This handler is subscribed inside try and removed in finally, so progress
				// updates are limited to this run even when it fails.
				automation.EntryExecuted += Automation_EntryExecuted;
				base.Execute(useSafeZHeight);
			}
			catch (RunAutomationException ex)
			{
				Utils.HandleException(ex, false);

				try
				{
					TesterServices.SetStagePosition(tester, rs, StagePosition.Camera);
					// The message is stored and shown only at the end of finally, after the stage
					// is back in camera position and the tester is idle.
					allUnitFailedErrorMessage = ex.Message;
					automation.CorrectRunNumber();
					automation.SetLogAutomationMessage(ex.Message);

					rs.CleanupFiducialMonitorWindow();
					rs.CleanupImageProcessWindow();
					rs.ErrorOccurred = true;
					rs.IsContinuous = false;
					rs.StripmapToAutomation = null;
				}
				catch (Exception ex2)
				{
					// A failure during error cleanup is only reported, so the outer finally still
					// restores EditMode and unsubscribes the handlers.
					WELRORA.UtilsManaged.Utils.HandleException(ex2, false);
				}
			}
			finally
			{
				automation.EntryExecuted -= Automation_EntryExecuted;
				// Restores the edit mode captured before it was forced to Unlimited during the
				// run.
				rs.EditMode = oldEditMode;
				ResetMatrixLocations();

				// moves top of machine to safe height when running EasyAutomation Automation.
				if (automation.EasyAutomation?.IsEnabled ?? false)
					TesterServices.GotoEasyAutomationSafeHeight(tester, rs, automation.EasyAutomation);

				// Always (also after an error) unspread the camera to prevent measurement errors or crashes.
				TesterServices.UnSpread(tester, rs);

				// Positions the tool only if the stage is not already at the camera position;
				// after a RunAutomationException the catch block has already moved it there.
				if (tester != null && tester.CurrentStagePosition != StagePosition.Camera)
				{
					automation.ToolPosition(true);
				}

				#region Tester Cleanup
				if (tester != null)
				{
					tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Idle);

					tester.PauseRequested -= HandlePauseRequest;
					tester.ResumeRequested -= HandleResumeRequest;
				}
				#endregion Tester Cleanup

				if (allUnitFailedErrorMessage != null)
				{
					// The message box goes through WpfControlExtensions.Invoke so that it is shown
					// on the UI thread when Execute runs on a worker thread.
					WpfControlExtensions.Invoke(new Action(() =>
					{
						WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(allUnitFailedErrorMessage, "Automation error", MessageBoxButton.OK);
					}));
				}

				// The catch block clears StripmapToAutomation, so the finished checks only run
				// after a run that did not raise a RunAutomationException.
				if (rs?.StripmapToAutomation != null)
				{
					rs.StripmapToAutomation.AutomationFinishedChecks(rs?.RemoteHost);
				}
			}
		}

		#endregion Overriden From IndexedAutomationEntry

		// This utility method updates the CurrentIndex, MaxIndex progress fields that tester progress bar control is bound to.
		private void Automation_EntryExecuted(object sender, EventArgs e)
		{
			// The maximum is refreshed on every executed entry, so the total can change while the
			// run is in progress.
			MaxProgressIndex = Item.GetNrOfExecutions();
			CurrentProgressIndex++;

			// Provide data to tester progress bar control.
			ITester tester = (Item as Automation)?.GetTester();
			if (tester != null)
			{
				tester.CurrentProgressIndex = CurrentProgressIndex;

				// When the last entry reports, the tester is set to Idle right away, before
				// Execute's finally does the same.
				if (CurrentProgressIndex == MaxProgressIndex)
				{
					tester.SetSystemStateProductiveTime(SystemStateSubStateProductiveTime.Idle);
				}
			}
		}

		public override List<IndexedAutomationEntry> GetAutomationEntries()
		{
			return GetSubEntries();
		}

		public void CheckAutomation()
		{
			// Only the third output is used; the run is refused when CheckContainer reports image
			// processing entries that need the 'Execute combined' entry.
			CheckContainer(false, false, false, out _, out _, out bool anyProcessImageEntry);

			if (anyProcessImageEntry)
			{
				throw new RunAutomationException("This automation uses 'Test Image Processing' or one or more 'Set Fiducial' entries have the 'Combined' option set. Make sure to add the 'Execute combined' entry to the start of the automation!", AutomationApplicationErrors.CheckAutomationError);
			}
		}

		public void GetAllMatrixEntries(out Dictionary<string, IAutomationMatrixSettings> allmatrixentries)
		{
			allmatrixentries = new Dictionary<string, IAutomationMatrixSettings>();
			// The dictionary passed in is replaced by the one CheckContainer's sibling
			// GetMatrixEntries returns through its out parameter.
			GetMatrixEntries(allmatrixentries, out allmatrixentries);
		}

		public void GetAllRemotelyControlledLeadframeLoadEntries(out IEnumerable<IRemoteControlledLeadframeLoadEntry> remotelyControlledLeadframeLoadEntries)
		{
			List<IRemoteControlledLeadframeLoadEntry> entries = new List<IRemoteControlledLeadframeLoadEntry>();

			// Each entry type is deduplicated on its own, so one item reached through several
			// indexed entries is added once.
			IEnumerable<LeadframeLoadEntry> localleadframeLoadEntries = GetAutomationEntries().Select(indexedEntry => indexedEntry.Item).OfType<LeadframeLoadEntry>().Distinct();
			if (localleadframeLoadEntries != null)
			{
				entries.AddRange(localleadframeLoadEntries);
			};

			IEnumerable<LeadframeLoadRemoteEntry> remoteLeadframeLoadEntries = GetAutomationEntries().Select(indexedEntry => indexedEntry.Item).OfType<LeadframeLoadRemoteEntry>().Distinct();
			if (remoteLeadframeLoadEntries != null)
			{
				entries.AddRange(remoteLeadframeLoadEntries);
			};

			IEnumerable<SetLeadframeEntry> remoteControlledLeadframeLoadEntries = GetAutomationEntries().Select(indexedEntry => indexedEntry.Item).OfType<SetLeadframeEntry>().Distinct();
			if (remoteControlledLeadframeLoadEntries != null)
			{
				entries.AddRange(remoteControlledLeadframeLoadEntries);
			}

			remotelyControlledLeadframeLoadEntries = entries;
		}

		///<inheritdoc cref="IndexedAutomationEntryContainer.GetAutomationStartIndex" />
		public override string GetAutomationStartIndex()
		{
			// With no start index set, the automation starts at top level index "0".
			return AutomationStartIndex ?? "0";
		}

		/// <summary>
		/// Clears the reported progress and resets the progress index.
		/// </summary>
		public static void StartExecute()
		{
			WELRORA.UtilsManaged.Utils.ClearReportProgress();
			// This counter is static and shared by all instances, so starting any automation
			// resets the progress of every other instance.
			_progressIndex = 0;
		}

		/// <summary>
		/// Retrieve current progress index
		/// </summary>
		/// <returns>The current progress index.</returns>
		public static int GetProgressIndex()
		{
			return _progressIndex;
		}
		/// <summary>
		/// Increment progress index by one
		/// </summary>
		public static void IncrementProgressIndex()
		{
			_progressIndex++;
		}

		/// <summary>
		/// Obtains an index based on the incoming index , incremented by one
		/// </summary>
		/// <example>
		/// Input {1,1,1} will return {1,1,2} as next index
		/// Input {2} will return {3} as next index
		/// </example>
		/// 
		/// <returns>A List of int</returns>
		public static List<int> NextIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			// An empty list throws on the last element access; only null is handled.
			if (index == null || indexcontainer == null) return null;

			List<int> nextindex = new List<int>(index);
			// Only the last element is incremented. When no entry exists at the new path, the
			// original list is returned unchanged, so callers can detect the end by comparing.
			int lasti = nextindex[nextindex.Count - 1];
			nextindex[nextindex.Count - 1] = lasti + 1;
			List<int> parentindex = GetParentIndex(indexcontainer, nextindex);
			IndexedAutomationEntryContainer parent = parentindex == null ? indexcontainer : FromIndexToIndexedEntryItem(indexcontainer, parentindex) as IndexedAutomationEntryContainer;
			if (parent != null && lasti + 1 < parent.ContainerItems.Count && IndexedAutomation.FromIndexToIndexedEntryItem(indexcontainer, nextindex) != null)
				return nextindex;
			return index;
		}

		/// <summary>
		/// Obtains an index based on the incoming index, decremented by one
		/// </summary> 
		/// <example>
		/// Input {2,1,1} will return {2,1,0} as previous index
		/// Input {2,1,0} will return {2,1} as previous index
		/// </example>
		/// 
		/// <returns>A List of int</returns>
		public static List<int> PreviousIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			if (index == null || indexcontainer == null) return null;

			List<int> previndex = new List<int>(index);
			int lasti = previndex[previndex.Count - 1];
			// Stepping back from a first child (element 0) moves to the parent path. Stepping to a
			// previous sibling extends the path to its last child when it is a non-empty container.
			if (lasti > 0)
				previndex[previndex.Count - 1] = lasti - 1;
			else previndex.RemoveAt(previndex.Count - 1);

			// FromIndexToIndexedEntryItem falls back to the last child for an out-of-range last
			// element, so this lookup succeeds in cases where the exact path has no entry.
			IndexedAutomationEntry entry = (IndexedAutomation.FromIndexToIndexedEntryItem(indexcontainer, previndex));
			if (entry != null)
			{
				IndexedAutomationEntryContainer entrycontainer = entry as IndexedAutomationEntryContainer;
				if (lasti > 0 && entrycontainer != null && entrycontainer.ContainerItems.Count > 0)
					previndex.Add((entry as IndexedAutomationEntryContainer).ContainerItems.Count - 1);
				return previndex;
			}
			return index;
		}

		private static AutomationEntryContainer FromIndexToIndexedEntryParent(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			IndexedAutomationEntry ie = FromIndexToIndexedEntryItem(indexcontainer, index);
			if (ie != null)
			{
				AutomationEntry ae = ie.Item;
				if (ae != null) return ae.GetParent();
			}
			return null;
		}

		/// <summary>
		/// Obtains an IndexedAutomationEntry corresponding to the incoming index
		/// </summary>
		/// <example>
		/// Input {1,1,1} will return <see cref="IndexedAutomationEntry"/> of type <see cref="IndexedAutomationEntryContainer"/>
		/// Input {1,1,2} will return <see cref="IndexedAutomationEntry"/> of type <see cref="IndexedAutomationEntry"/>
		/// Input {2} will return <see cref="IndexedAutomationEntry"/> of type <see cref="IndexedAutomationEntryContainer"/>
		/// </example>
		/// 
		/// <returns><see cref="IndexedAutomationEntry"/></returns>
		public static IndexedAutomationEntry FromIndexToIndexedEntryItem(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			IndexedAutomationEntry ie = null;
			IndexedAutomationEntryContainer icontainer = indexcontainer;

			if (icontainer != null)
			{
				// Walks the path one level per element: every element but the last must select a
				// nested container, and the last selects the entry inside the container reached.
				// Example: {1,0,2} takes child 1 of the root, then child 0 of that, then entry 2
				// of the result.
				for (int i = index.Count - 1, j = 0; j <= i; j++)
				{
					int indexnr = index[j];
					if (j < i)
					{
						// An out-of-range or non-container step stops the walk early and the
						// method returns null, because ie is only assigned on the final element.
						if (indexnr >= icontainer.ContainerItems.Count)
							break;
						icontainer = icontainer.ContainerItems[indexnr] as IndexedAutomationEntryContainer;
						if (icontainer != null)
							continue;
						break;
					}
					// A last element past the end falls back to the last child, so {5} on a
					// container with three children returns child 2; an empty container yields
					// null.
					if (indexnr < icontainer.ContainerItems.Count)
						ie = icontainer.ContainerItems[indexnr];
					else
						ie = icontainer.ContainerItems.LastOrDefault();
				}
			}
			return ie;
		}

		/// <summary>
		/// Removes the entry at the incoming index from its parent <see cref="AutomationEntryContainer"/> and disposes the indexed entry
		/// </summary>
		/// <example>
		/// Input {1,1,1} will remove the entry from the Automation Entry Container at this index
		/// Input {2} will remove the entry from the Automation Entry Container at this index
		/// </example>
		public static void DeleteItemFromIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			IndexedAutomationEntry ie = FromIndexToIndexedEntryItem(indexcontainer, index);
			
			// also removes container.
			AutomationEntryContainer e = FromIndexToIndexedEntryParent(indexcontainer, index);
			if (e != null)
			{
				int childindex = index[index.Count - 1];
				e.RemoveAutomationEntry(childindex);
			}

			// Disposal runs whether or not a parent was found, and after the entry has been
			// removed from its parent.
			ie.Dispose();
			return;
		}

		/// <summary>
		/// Gets the index to retrieve the parent entry of the current entry
		/// </summary>
		/// <param name="indexcontainer">The container the index refers to.</param>
		/// <param name="index">The index of the current entry.</param>
		/// <returns>The parent index, or null for a top level index.</returns>
		private static List<int> GetParentIndex(IndexedAutomationEntryContainer indexcontainer, List<int> index)
		{
			int i = index.Count - 1;
			// A single-element path already refers to a top level entry, so it has no parent path.
			if (i > 0)
			{
				List<int> parentindex = new List<int>(index);
				parentindex.RemoveAt(i);
				return parentindex;
			}
			return null;
		}


		protected override void Dispose(bool disposing)
		{
			// Guards against running the cleanup twice; Item is cleared only when disposing from
			// managed code.
			if (_disposed)
				return;
			if (disposing)
			{
				Item = null;
			}

			_disposed = true;
			base.Dispose(disposing);
		}
	}
}
