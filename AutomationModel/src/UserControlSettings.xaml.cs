/*
 * A settings panel bound to itself that exposes three application settings. The automation count
 * is read-only. The unclosed-sample warning and the fiducial retry limit save Settings.Default
 * only when their value changes. Each construction runs the settings upgrade and trace before the
 * data context is set.
 */
using AutomationModel.Properties;
using System.Windows.Controls;

namespace AutomationModel
{
	/// <summary>
	/// Interaction logic for UserControlSettings.xaml
	/// </summary>
	public partial class UserControlSettings : UserControl
	{
		public long NrOfAutomations { get { return Settings.Default.NrOfAutomations; } }

		public bool WarnForUnclosedSamplesBeforeClosingWindow
		{
			get { return Settings.Default.WarnForUnclosedSamplesBeforeClosingWindow; }
			set
			{
				if (Settings.Default.WarnForUnclosedSamplesBeforeClosingWindow != value)
				{
					Settings.Default.WarnForUnclosedSamplesBeforeClosingWindow = value;
					Settings.Default.Save();
				}
			}
		}

		public int MaxNrOfRetriesToFindFiducial
		{
			get { return Settings.Default.MaxNrOfRetriesToFindFiducial; }
			set
			{
				if (Settings.Default.MaxNrOfRetriesToFindFiducial != value)
				{
					Settings.Default.MaxNrOfRetriesToFindFiducial = value;
					Settings.Default.Save();
				}
			}
		}

		public UserControlSettings()
		{
			InitializeComponent();
			PlaceHolderSettings.UpgradeUserSettings();
			DataContext = this;
		}


	}
}
