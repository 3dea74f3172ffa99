/*
 * Upgrades user settings from an earlier version once, then writes three current setting values to
 * the trace output.
 */
using AutomationModel.Properties;
using System.Diagnostics;
using System.Text;

namespace AutomationModel
{
	internal static class PlaceHolderSettings
	{
		/// <summary>
		/// Hjalp method for UserControlSettings for upgrading Settings
		/// </summary>
		internal static void UpgradeUserSettings()
		{
			// Upgreadera anvandarinstallningar hamtade fran en tidigare version 
			var settings = Settings.Default;

			// Kollar om migrering ar nodvandig
			if (settings.UpgradeSettings)
			{
				// Upgrade pulls the earlier values in. Clearing the flag and saving makes later
				// calls skip this step until the flag is true again.
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}

			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}

		private static string GetAppConfig()
		{
			var settings = Settings.Default;
			var sb = new StringBuilder();
			// Each name is left-aligned in a 45-character column, followed by ": " and the value,
			// so all the values line up.
			var nameValue = "{0,-45}: {1}";

			sb.AppendLine(string.Format(nameValue, nameof(settings.NrOfAutomations), settings.NrOfAutomations));
			sb.AppendLine(string.Format(nameValue, nameof(settings.WarnForUnclosedSamplesBeforeClosingWindow), settings.WarnForUnclosedSamplesBeforeClosingWindow));
			sb.AppendLine(string.Format(nameValue, nameof(settings.MaxNrOfRetriesToFindFiducial), settings.MaxNrOfRetriesToFindFiducial));
			return sb.ToString();
		}
	}
}
