/*
 * Automation entry that pauses a run, either by sleeping a fixed number of milliseconds or by
 * waiting for the operator. When TimeMode is false it can first poll a tester input every 50 ms
 * until the input reads the expected value, the run is cancelled or the timeout runs out. On
 * timeout, or when no input wait is set up, it blocks until the joystick Test button is pressed,
 * wrapped by the automation's operator-confirmation hook. Every setting except FontSettings raises
 * a change notification only when its value actually differs.
 */
using System;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    /// <summary>Stop execution of automation for a some time</summary>
    [Serializable]
    public class WaitEntry : AutomationEntry
    {
        [XmlIgnore]
        bool _hasBuzzerOrStacklight = false;

        /// <summary>
        /// True selects the fixed sleep of Wait milliseconds in Execute; false selects the input
        /// wait or the joystick wait.
        /// </summary>
        bool _TimeMode = true;

        bool _waitForInput = false;

        string _providerName;

        /// <summary>
        /// Upper limit for the input poll loop: each pass adds 50 to the counter and sleeps 50 ms,
        /// so the default of 1E6 allows up to 20000 polls, about 1000 seconds.
        /// </summary>
        double _timeoutForInput = 1E6;

        /// <summary>
        /// Index and InputValue, together with ProviderName, pick the input that CheckInput tests
        /// and the value that counts as reached.
        /// </summary>
        int _index = 0;

        bool _inputValue = true;

        /// <summary>
        /// Default pause in TimeMode, in milliseconds.
        /// </summary>
        double _Wait = 1000;

        SerializableFontSettings _fontSettings = new SerializableFontSettings();

        public WaitEntry()
            : base()
        {
            // Tags the entry with the Wait command type, stored as a byte.
            CommandType = (byte)ENAutomationCommandTypes.Wait;
        }

        /// <summary>
        /// Computed from resources and excluded from XML serialization, like SupportEditAction
        /// below.
        /// </summary>
        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Wait;
            }
        }


        [XmlIgnore]
        public override bool SupportEditAction
        {
            get
            {
                return true;
            }
        }

        public bool HasBuzzerOrStacklight
        {
            get
            {
                return _hasBuzzerOrStacklight;
            }
            set
            {
                if (_hasBuzzerOrStacklight != value)
                {
                    _hasBuzzerOrStacklight = value;
                    OnPropertyChanged("HasBuzzerOrStacklight");
                }
            }
        }

        public bool TimeMode
        {
            get
            {
                return _TimeMode;
            }
            set
            {
                if (_TimeMode != value)
                {
                    _TimeMode = value;
                    OnPropertyChanged("TimeMode");
                }
            }
        }

        public bool WaitForInput
        {
            get
            {
                return _waitForInput;
            }
            set
            {
                if (_waitForInput != value)
                {
                    _waitForInput = value;
                    OnPropertyChanged("WaitForInput");
                }
            }
        }

        public string ProviderName
        {
            get
            {
                return _providerName;
            }
            set
            {
                if (_providerName != value)
                {
                    _providerName = value;
                    OnPropertyChanged("ProviderName");
                }
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public bool InputValue
        {
            get
            {
                return _inputValue;
            }
            set
            {
                if (_inputValue != value)
                {
                    _inputValue = value;
                    OnPropertyChanged("InputValue");
                }
            }
        }

        public double TimeoutForInput
        {
            get
            {
                return _timeoutForInput;
            }
            set
            {
                if (_timeoutForInput != value)
                {
                    _timeoutForInput = value;
                    OnPropertyChanged("TimeoutForInput");
                }
            }
        }

        public double Wait
        {
            get
            {
                return _Wait;
            }
            set
            {
                if (_Wait != value)
                {
                    _Wait = value;
                    OnPropertyChanged("Wait");
                }
            }
        }

        string _WaitMessage = null;

        public string WaitMessage
        {
            get
            {
                return _WaitMessage;
            }
            set
            {
                if (_WaitMessage != value)
                {
                    _WaitMessage = value;
                    OnPropertyChanged("WaitMessage");
                }
            }
        }

        /// <summary>Stop execution of automation for a specific time</summary>
        /// <param name="indexedentry">Indexed entry in which this entry is integrated</param>
        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();

            if (TimeMode)
            {
                // Wait is cut to whole milliseconds, so 1500.7 sleeps 1500 ms; Thread.Sleep treats
                // -1 as infinite and rejects other negative values.
                System.Threading.Thread.Sleep((int)Wait);
            }
            else
            {
                RunSettings runSettings = GetActiveRunSettings();
                Automation automation = GetAutomation();
                if (WaitForInput)
                {
                    //Check the inputvalue
                    bool? inputok = tester.CheckInput(ProviderName, Index, InputValue);
                    // Only true counts as reached, so false or null keeps the wait going. If the
                    // input is already set, the entry logs this and returns with no loop and no
                    // joystick wait.
                    if (inputok == true)
                    {
                        runSettings.LogAutomationMessage = string.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' not needed, value already set", ProviderName, Index, InputValue);
                        return;
                    }

                    bool waitForJoyStick = true;
                    // The counter stands for elapsed time: it starts at 0 and steps by 50 while
                    // each pass sleeps 50 ms, so a timeout of 200 gives passes at 0, 50, 100 and
                    // 150, four checks in all.
                    for (int i = 0; i < TimeoutForInput; i += 50)
                    {
                        inputok = tester.CheckInput(ProviderName, Index, InputValue);
                        if (inputok == true)
                        {
                            runSettings.LogAutomationMessage = string.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' succeeded", ProviderName, Index, InputValue);
                            waitForJoyStick = false;
                            break;
                        }
                        // Cancellation is checked after the input on each pass, and it clears the
                        // flag so a cancelled run does not fall through to the joystick wait.
                        if (runSettings.CancellationToken.IsCancellationRequested)
                        {
                            runSettings.LogAutomationMessage = string.Format("Wait for input for provider '{0}', index '{1}' and input value '{2}' canceled", ProviderName, Index, InputValue);
                            waitForJoyStick = false;
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                    }
                    // Still true only when the loop ran out without reaching the input, so the
                    // operator must confirm with the Test button instead.
                    if (waitForJoyStick)
                    {
                        WaitOnJoyStickButton(tester, automation, runSettings);
                    }
                }
                else
                {
                    WaitOnJoyStickButton(tester, automation, runSettings);
                }
            }
        }

        public bool OperatorAssist
        {
            get => _operatorAssist;
            set
            {
                if (_operatorAssist != value)
                {
                    _operatorAssist = value;
                    OnPropertyChanged("OperatorAssist");
                }
            }
        }
        bool _operatorAssist = false;

        public bool CloseDoor
        {
            get => _closeDoor;
            set
            {
                if (_closeDoor != value)
                {
                    _closeDoor = value;
                    OnPropertyChanged("CloseDoor");
                }
            }
        }
        bool _closeDoor = false;


        private void WaitOnJoyStickButton(ITester tester, Automation automation, RunSettings runsettings)
        {
            // With OperatorAssist, the tester's standby time is set to ConfirmStart_2H during the
            // operator wait and set to TimeOut_0min once the wait returns.
            if (OperatorAssist && tester != null)
            {
                tester.SetSystemStateStandByTime(WELRORA.SigmaInterfaces.SystemStateSubStateStandbyTime.ConfirmStart_2H);
            }
            // When automation is null, the null-conditional skips the joystick wait, but the
            // standby settings around it still run. The prompt is WaitMessage with "Wait: " in
            // front, shown with FontSettings.
            automation?.WrapAroundWaitingOnOperatorConfirmation(() =>
            {
                AutomationModel.Services.TesterServices.WaitOnJoystickTestButton(GetTester(), GetActiveRunSettings(), "Wait: " + WaitMessage, false, runsettings.CancellationToken, FontSettings);
            });
            if (OperatorAssist && tester != null)
            {
                tester.SetSystemStateStandByTime(WELRORA.SigmaInterfaces.SystemStateSubStateStandbyTime.TimeOut_0min);
            }
        }

        public SerializableFontSettings FontSettings
        {
            get
            {
                return _fontSettings;
            }
            set
            {
                // This setter has no equality check, so assigning the same instance still raises
                // FontSettings.
                _fontSettings = value;
                OnPropertyChanged("FontSettings");
            }
        }

        public override string ToString()
        {
            // Describes the active mode: the sleep time in TimeMode, otherwise the input wait with
            // its joystick fallback, or the joystick wait alone.
            return "Wait entry, " +
                (TimeMode ? string.Format("{0} [ms]", Wait) : (WaitForInput ? string.Format("Wait for input {0} for {1} [ms], if not triggered wait until Test button is pressed", Index, TimeoutForInput) : "Wait until joystick Test button is pressed"));
        }
    }
}
