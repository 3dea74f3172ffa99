/*
 * Pairs a test entry with a map of numbered choices and a designation-visibility flag. Every
 * instance of this view model references the same flag object, so toggling it affects all of them
 * at once.
 */
using System.Collections.Generic;
using AutomationModel.Entries;
using WELRORA.UtilsManaged45;
using System.Linq;

namespace AutomationModel.ViewModels
{
	public class ViewModelTestParameters : SimpleINotifyPropertyChangedImplementation
	{
		public ViewModelTestParameters(TestEntry testEntry, 
			Dictionary<int, string> choices)
		{
			TestEntry = testEntry;
			Choices = choices;
			DesignationVisibilityState = TestEntryDesignationVisibilityState.Instance;

			// An unset definition number defaults to the key of the first enumerated choice. An
			// empty dictionary yields the default pair, so the key becomes 0.
			if (!TestEntry.DefinitionNr.HasValue && choices != null)
			{
				TestEntry.DefinitionNr = choices.FirstOrDefault().Key;
			}
		}
		public TestEntry TestEntry { get; private set; }
		public Dictionary<int, string> Choices { get; private set; }
		public TestEntryDesignationVisibilityState DesignationVisibilityState { get; private set; }

		public class TestEntryDesignationVisibilityState : SimpleINotifyPropertyChangedImplementation
		{
			private TestEntryDesignationVisibilityState()
			{
			}



			private static TestEntryDesignationVisibilityState _instance;

			/// <summary>
			/// The instance is created on first access and reused afterwards; the private
			/// constructor keeps it the only one.
			/// </summary>
			public static TestEntryDesignationVisibilityState Instance
			{
				get
				{
					if (_instance == null)
						_instance = new TestEntryDesignationVisibilityState();
					return _instance;
				}
			}

			private bool _showDesignation;
			public bool ShowDesignation
			{
				get => _showDesignation;
				// Change notification is raised on every assignment, even when the value is
				// unchanged.
				set
				{
					_showDesignation = value;
					OnPropertyChanged();
				}
			}
		}
	}
}
