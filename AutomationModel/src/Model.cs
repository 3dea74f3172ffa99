using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using AutomationModel;
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace AutomationModel
{
	/// <summary>
	/// Implements IAutomationModel. Holds at most one current automation, plus the matrix and
	/// leadframe entries read from it when it is set.
	/// </summary>
	public class Model : IAutomationModel
	{
		#region construction

		/// <summary>
		/// Creates an empty automation model
		/// </summary>
		public Model()
		{
		}		

		#endregion construction

		/// <summary>
		/// A user with no culture falls back to the invariant culture, so resources still resolve.
		/// </summary>
		private void SetResourceCulture(User user)
		{	
			CultureInfo newCulture = user?.Culture;
			Resources.Culture = newCulture == null ? CultureInfo.InvariantCulture : newCulture;
		}

		#region IAutomationModel

		/// <summary>
		/// Must create an Automation Editor for the specified automation
		/// </summary>
		/// <param name="storedautomation"></param>
		/// <param name="tester"></param>
		/// <param name="automationmodelservices"></param>
		/// <returns></returns>
		public UserControl GetAutomationEditor(byte[] storedautomation, ITester tester, IAutomationModelServices automationmodelservices, IUserRightsEvaluator userRightsEvaluator, object existingViewModel, Window mainWindow)
		{
			// An existing editor view model is reused as it is, and nothing is rebuilt from the
			// byte array.
			ViewModelAutomationEditor viewModel = existingViewModel as ViewModelAutomationEditor;
			
			if (viewModel == null)
			{
				Automation automation = GetAutomation(storedautomation, tester);

				// Without services no view model is built, and the method returns null instead of
				// a half-prepared editor.
				if (automationmodelservices != null)
				{
					PrepareAutomation(automation, automationmodelservices);

					automation.ActiveRunSettings.EditMode = JoystickEditMode.AutomationEditor;
					automation.ActiveRunSettings.BaseControl = automationmodelservices.GetBaseControl();

                    // This sets a static, so it affects every automation in the process, not just
                    // this one.
                    GenericRunSettings.MainWindow = mainWindow;

					if (automation.ActiveRunSettings.CurrentUser != null)
					{
						// The culture must be set before the view model is built so its resources
						// load in the user's language.
						SetResourceCulture(automation.ActiveRunSettings.CurrentUser);
					}

					//create the view- and viewmodels for the automationeditor
					viewModel = new ViewModelAutomationEditor(automation, userRightsEvaluator);
				}
			}

			if (viewModel != null)
			{
				return new ViewUserControlAutomationEditor(viewModel);
			}
			return null;
		}

		public Window GetAutomationRunWindow(Window parent)
		{
			// Returns null until SetCurrentAutomation has loaded an automation.
			if (_currentAutomation != null)
			{
				ViewModelWindowRunAutomation viewModelWindowRunAutomation = new ViewModelWindowRunAutomation(_currentAutomation, null, false);
				ViewWindowRunAutomation windowRunAutomation = new ViewWindowRunAutomation(viewModelWindowRunAutomation) { Owner = parent };
				return windowRunAutomation;
			}

			return null;
		}

		/// <summary>
		/// Builds the automation, adds a lower-limit entry only for pull tests, sets the
		/// easy-automation heights and saves it back.
		/// </summary>
		public void PrepareEasyAutomation(byte[] storedAutomation, ITester tester, IAutomationModelServices automationModelServices, bool pullMethod, double lowerLimit, double safeHeight, double alignmentHeight, double sampleHeight)
		{
			Automation automation = GetAutomation(storedAutomation, tester);
			PrepareAutomation(automation, automationModelServices);

			if (pullMethod)
			{
				automation.AddAutomationEntry(new LowerLimitEntry{ZPosition = lowerLimit}, null, false);
			}

			automation.EasyAutomation.IsEnabled = true;
			automation.EasyAutomation.SafeHeight = safeHeight;
			automation.EasyAutomation.AlignmentHeight = alignmentHeight;
			automation.EasyAutomation.SampleHeight = sampleHeight;
			
			automation.SaveAutomation();
		}
		
		/// <summary>
		/// Gets all matrices from the automation (name and value of NrRows and NrColumns)
		/// for the current active automation.
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, IAutomationMatrixSettings> GetMatrixEntries()
		{
			// Null means no current automation. The returned dictionary is the one filled by the
			// last successful SetCurrentAutomation.
			if (_currentAutomation == null)
			{
				return null;
			}

			Utils.ReportProgress("Getting the automation matrix entries for automation: '" + _currentAutomation.AutomationName + "'");
			return _matrixentries;
		}

		/// <summary>
		/// Gets all leadframe load entries that are remotely controlled from the automation
		/// for the current active automation.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IRemoteControlledLeadframeLoadEntry> GetRemotelyControlledLeadframeLoadEntries()
		{
			if (_currentAutomation == null)
			{
				return null;
			}
				
			Utils.ReportProgress("Getting the remotely controlled leadframe load entries for automation: '" + _currentAutomation.AutomationName + "'");
			return _remotelyControlledLeadframeLoadEntries;
		}

		/// <summary>
		/// Tells the model that the specified automation has been activated.
		/// </summary>
		/// <param name="storedautomation"></param>
		/// <param name="tester"></param>
		/// <param name="automationModelServices"></param>
		public void SetCurrentAutomation(byte[] storedautomation, ITester tester, IAutomationModelServices automationModelServices)
		{
			//Invalidate the current automation
			_currentAutomation = null;

			// The current automation stays null when any input is missing, so later calls see no
			// active automation.
			if (storedautomation == null || tester == null || automationModelServices == null)
			{
				return;
			}

			//Read the automation from the byte array
			_currentAutomation = GetAutomation(storedautomation, tester);

			if (_currentAutomation == null)
			{
				return;
			}

			PrepareAutomation(_currentAutomation, automationModelServices);

			// The matrix and leadframe entries are read from the indexed tree, not the nested one.
			IndexedAutomationEntryContainer indexedAutomation;
			_currentAutomation.AutomationTreeStructureToIndexedAutomationTreeStructure(out indexedAutomation);

			IndexedAutomation idxaut = indexedAutomation as IndexedAutomation;
			idxaut?.GetAllMatrixEntries(out _matrixentries);
			// The leadframe entries keep their previous value when the tree is not an
			// IndexedAutomation.
			if (idxaut == null)
			{
				return;
			}
			idxaut.GetAllRemotelyControlledLeadframeLoadEntries(out _remotelyControlledLeadframeLoadEntries);
		}

		/// <summary>
		/// Tells the model to perform the current automation using the specified parent window as the parent for any
		/// boxes that require user input.
		/// </summary>
		/// <param name="runWindow"></param>
		public void RunCurrentAutomation(Window runWindow)
		{
			if (runWindow == null)
			{
				return;
			}

            ViewModelWindowRunAutomation viewmodel = null;
            
                // The view model is read on the window's dispatcher thread, but PerformAutomation
                // runs on the caller's thread after Invoke returns.
                runWindow.Invoke(() =>
                {
                
                    try
					{
						viewmodel = runWindow.DataContext as ViewModelWindowRunAutomation;
					}
					catch (Exception e)
					{
						e.HandleException();
					}

				});

			// Does nothing when the window's DataContext is not a run-automation view model.
			viewmodel?.PerformAutomation();
		}


		/// <summary>
		/// Tells the model to remotely close the window, in case a window is already launched to run the automation.
		/// </summary>
		/// <param name="runWindow"></param>
		public void RemotelyCloseCurrentAutomationWindow(Window runWindow)
		{
			if (runWindow == null)
			{
				return;
			}

			runWindow.Invoke(() =>
			{
				try
				{
					ViewModelWindowRunAutomation viewmodel = runWindow.DataContext as ViewModelWindowRunAutomation;
					if (viewmodel != null)
					{
						// The flag must be set before Close so the close handling skips saving.
						viewmodel.CloseWithoutSave = true;
						runWindow.Close();
					}
				}
				catch (Exception e)
				{
					e.HandleException();
				}
			});
		}

		/// <summary>
		/// Pauses the currently running automation. This means that the current automation entry will always be finished but the next entry will not be executed. All entry functions running in the currently executed entry must not wait for the untilpause event now but complete their task as soon as possible.
		/// </summary>
		public void PauseCurrentAutomation()
		{
			// Only sets the flag. The running entry finishes before the pause takes effect.
			if (_currentAutomation != null)
			{
				_currentAutomation.ShouldPause = true;
			}
		}

		/// <summary>
		/// Resumes a paused automation.
		/// </summary>
		public void ResumeCurrentAutomation()
		{
			if (_currentAutomation != null)
			{
				// Refuses to resume while the machine cannot move, so ShouldPause stays true.
				if (!_currentAutomation.MachineReadyToMove())
				{
					throw new RunAutomationException(Resources.MachineStalled_text, AutomationApplicationErrors.ErrorWhileMoving);
				}
		
				_currentAutomation.ShouldPause = false;
			}
		}

		/// <summary>
		/// Function used to extract run statistics stored in the automation
		/// </summary>
		/// <param name="storedautomation"></param>
		/// <param name="tester"></param>
		public void GetRunStatisticsFromAutomation(byte[] storedautomation, ITester tester, out bool automationAborted, out int totalNrOfMeasurements, out int totalNrFailedMeasLastRun)
		{
			// Outputs default to not aborted with zero counts when there is no stored automation
			// or run storage.
			automationAborted = false;
			totalNrOfMeasurements = 0;
			totalNrFailedMeasLastRun = 0;
			
			if (storedautomation != null)
			{
				Automation automation = GetAutomation(storedautomation, tester);
				if (automation != null)
				{
					RunStorage runStorage = automation.GetRunStorage();
					if (runStorage != null)
					{
						automationAborted = runStorage.AutomationAborted;
						totalNrOfMeasurements = runStorage.TotalNrMeasurements;
						totalNrFailedMeasLastRun = runStorage.TotalNrFailedMeasLastRun;
						
						// Only the aborted flag is cleared after reading; the counts are kept. The
						// cleared flag is not saved back to the byte array here.
						runStorage.AutomationAborted = false;

						// If you want to reset these, do it from the automation editor.
					}
				}
			}
		}

		#endregion IAutomationModel

		/// <summary>
		/// Gets an automation, either from the byte array or instantiates a new empty automation, also binding the provided tester
		/// </summary>
		/// <param name="storedautomation"></param>
		/// <param name="tester"></param>
		/// <returns></returns>
		private Automation GetAutomation(byte[] storedautomation, ITester tester)
		{
			Automation automation;
			// A null array gives a new empty automation bound to the tester instead of failing.
			if (storedautomation == null)
			{
				automation = new Automation();
				automation.SetTester(tester);
			}
			else
			{
				automation = Automation.GetAutomationFromByteArray(storedautomation, tester);
			}
			return automation;
		}

		/// <summary>
		/// Prepares an automation by providing it with access to necessary services.
		/// </summary>
		/// <param name="automation"></param>
		/// <param name="automationModelServices"></param>
		public void Prepare(Automation automation, IAutomationModelServices automationModelServices)
		{
			PrepareAutomation(automation, automationModelServices);
		}

		private static void PrepareAutomation(Automation automation, IAutomationModelServices automationmodelservices)
		{
			//Prepare the automation by giving it access to the automation model services
			automation.SetAutomationModelServices(automationmodelservices);			
		}

		public Automation GetCurrentAutomation()
		{
			return _currentAutomation;
		}

		public byte[] GetCurrentAutomationByteArray()
		{
			return _currentAutomation?.GetByteArray();
		}

		/// <summary>
		/// The automation must not be null; its run settings are used directly.
		/// </summary>
		public void SetStartedUnderRemoteControl(Automation automation, bool startedUnderRemoteControl)
		{
			automation.ActiveRunSettings.StartedUnderRemoteControl = startedUnderRemoteControl;
		}
		
		#region members

		private Dictionary<string, IAutomationMatrixSettings> _matrixentries;
		private IEnumerable<IRemoteControlledLeadframeLoadEntry> _remotelyControlledLeadframeLoadEntries;

		private Automation _currentAutomation = null;

		#endregion members
	}
}
