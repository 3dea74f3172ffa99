/*
 * Lets the user choose a percentage on a slider and saves it, cast to a byte, as
 * ResultcodePercentage in the shared machine parameters before closing. A value can be confirmed
 * three ways: the OK button, a digit key, or a tester joystick button. A digit key sets the value
 * in tens and closes at once. The keyboard and joystick handlers are attached on Loaded and
 * removed on Unloaded, so they act only while the window is shown. Joystick handling is passed to
 * QueueInvoke rather than run directly in the tester's event.
 */
namespace WELRORA.CondorSigma
{
    using System;
	using System.Windows;
	using System.Windows.Input;
    using System.Linq;
    using System.Diagnostics;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    public partial class WindowGradingPercentage : Window
    {
		public delegate void WindowGradingKeyUp(object sender, KeyEventArgs e);
		public static event WindowGradingKeyUp WindowGradingKeyIsUp;

		private MachineParameters machineParameters;

		protected void OnWindowGradingKeyUp(object sender, KeyEventArgs e)
		{
			if (WindowGradingKeyIsUp != null)
				WindowGradingKeyIsUp(sender, e);
		}

		/// <summary>
		/// These two arrays line up by index: entry i in either one is digit i, so the numeric
		/// keypad and the top number row give the same value.
		/// </summary>
		private Key[] n0_9_keys = new Key[] { Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9 };
		private Key[] d0_9_keys = new Key[] { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9 };

		public WindowGradingPercentage()
		{
			InitializeComponent();
			machineParameters = (MachineParameters)Context.GetInstance().MachineParameters;
		}

		public WindowGradingPercentage(Window owner, ITester tester)
			: this()
		{
			Owner = owner;
			ShowInTaskbar = false;

			if (machineParameters.ResultcodePercentage.HasValue)
			{
				sliderPercentage.Value = 0;
				sliderPercentage.Value = machineParameters.ResultcodePercentage.Value;
			}
			// If tester is null, only keyboard input is hooked up.
			Loaded += (s, e) =>
			{
				KeyUp += new KeyEventHandler(WindowGradingPercentage_KeyUp);
				if (tester != null)
					tester.BtnPressed += tester_BtnPressed;
			};
			Unloaded += (s, e) =>
			{
				KeyUp -= new KeyEventHandler(WindowGradingPercentage_KeyUp);
				if (tester != null)
					tester.BtnPressed -= tester_BtnPressed;
			};
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The cast truncates any fraction, so a slider value of 37.8 is stored as 37.
            machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;
            Close();
        }

		private void WindowGradingPercentage_KeyUp(object sender, KeyEventArgs e)
		{
			// While the text box has focus, keys are left to it instead of choosing a value and
			// closing.
			if (textGradingPercentage.IsFocused)
				return;
			Utils45.LogFunctionCall(this, "WindowGradingPercentage_KeyUp");
			try
			{
				// Example: D7 or NumPad7 matches at i = 7 and sets 70. Keys that are not digits
				// match nothing, and the window stays open.
				for (int i = 0; i <= n0_9_keys.Count() - 1; i++)
				{
					if (n0_9_keys[i] == e.Key || d0_9_keys[i] == e.Key)
					{
						sliderPercentage.Value = i * 10;
						machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;

						Close();
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		private void tester_BtnPressed(object sender, BtnPressedEventArgs e)
		{
			Trace.WriteLine(Utils.Timestamp + string.Format(" {0}.{1}({2})", this.GetType().Name, Utils45.GetNameOfCallingFunction("tester_BtnPressed"), e.Btn));
			// The button is copied into a local so the queued action reads the value from this
			// event.
			var currentButton = e.Btn;
			Action methodInvoke = () =>
			{
				try
				{
					// Green or Start saves and closes. Red and yellow step the value down or up by
					// 10. Blue jumps to 50.
					if ((currentButton == JoystickButtons.Btn5_GreenTop) || (currentButton == JoystickButtons.StartButton))
					{
						machineParameters.ResultcodePercentage = (byte)sliderPercentage.Value;
						Close();
					}
					else if (currentButton == JoystickButtons.Btn1_RedTop)
					{
						// The guards keep the steps within 0 to 100. At 95, yellow does nothing,
						// and at 5, red does nothing.
						if (sliderPercentage.Value >= 10)
							sliderPercentage.Value -= 10;
					}
					else if (currentButton == JoystickButtons.Btn2_BlueTop)
					{
						sliderPercentage.Value = 50;
					}
					else if (currentButton == JoystickButtons.Btn3_YellowTop)
					{
						if (sliderPercentage.Value <= 90)
							sliderPercentage.Value += 10;
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}
			};
			this.QueueInvoke(methodInvoke);
		}
	}
}
