/*
 * Shows the results of start-up system checks: the control creates a SystemChecks object, binds to
 * it and runs its checks on a background task. The single check tests whether the executing
 * assembly is marked large address aware, publishes the result through a change-notifying property
 * and reports an error when it is not.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using EditBinUtils = WELRORA.UtilsManaged.EditBinUtils;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigma
{
	public partial class UserControlSystemChecks : UserControlNotifyPropertyChanged
	{
		public SystemChecks SystemChecks
		{
			get { return _systemChecks; }
			set
			{
				if (_systemChecks != value)
				{
					_systemChecks = value;
					OnPropertyChanged("SystemChecks");
				}
			}
		}

		private SystemChecks _systemChecks;

		public UserControlSystemChecks()
			: base()
		{
			InitializeComponent();
			// The instance is assigned before DataContext, so the binding sees the object that the
			// task later updates.
			SystemChecks = new SystemChecks();

			DataContext = SystemChecks;
			
			// The check runs off the UI thread, and its property change is raised from that task;
			// exceptions are handled inside the task because nothing awaits it.
			Task.Run(() =>
			{
				Utils45.LogStartBackgroundTask();
				try
				{
					SystemChecks.PerformSystemChecks();
				}
				catch (Exception exception)
				{
					Utils.HandleException(exception);
				}
			});
		}
	}

	public class SystemChecks : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
	{
		public bool IsLargeAddressAware
		{
			get
			{
				return _isLargeAddressAware;
			}
			set
			{
				if (_isLargeAddressAware != value)
				{
					_isLargeAddressAware = value;
					OnPropertyChanged("IsLargeAddressAware");
				}
			}
		}

		private bool _isLargeAddressAware;

		public void PerformSystemChecks()
		{
			// check IsLargeAddressAware (needed for large memory processes)
			IsLargeAddressAware = CheckLargeAddressAware();

			if (IsLargeAddressAware == false)
			{
				Utils.ReportError(
					new CondorSigmaException(
						"The application cannot handle large bitmap images or image recognition (Halcon) (is not 'LargeAddressAware')",
						ApplicationErrors.IDS_ERR_WARNING_16BIT_APPLICATION_USED));
			}
		}

		/// <summary>
		/// Static, so the check can run without a SystemChecks instance; it reads the executing
		/// assembly's file through its full location.
		/// </summary>
		public static bool CheckLargeAddressAware()
		{
			// The full path of the executing assembly, so the check works from any current directory.
			var fn = Assembly.GetExecutingAssembly().Location;
			return EditBinUtils.IsLargeAddressAware(fn);
		}
	}
}
