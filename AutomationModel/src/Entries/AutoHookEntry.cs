/*
 * An automation step that, when executed, installs its own auto-hook parameters as the active
 * auto-hook parameters of the current run settings. Its properties raise change notifications only
 * when the assigned value differs, and the UI content property is excluded from XML serialization.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    [Serializable]
    public class AutoHookEntry : AutomationEntry
    {
        /// <summary>
        /// New entries start with auto-hook enabled.
        /// </summary>
        private AutoHookParameters _autoHookParameters = new AutoHookParameters {EnableAutoHook = true};
        private UIElement _autoHookParametersContent;

        [XmlIgnore]
        public override string TypeName => Resources.Autohook;

        public AutoHookParameters AutoHookParameters
        {
            get => _autoHookParameters;
            set
            {
                // Listeners are notified only on a real change, so assigning the current value
                // again raises no event.
                if (_autoHookParameters != value)
                {
                    _autoHookParameters = value;
                    OnPropertyChanged(nameof(AutoHookParameters));
                }
            }
        }

        [XmlIgnore]
        public UIElement AutoHookParametersContent
        {
            get => _autoHookParametersContent;
            set
            {
                if (_autoHookParametersContent != value)
                {
                    _autoHookParametersContent = value;
                    OnPropertyChanged(nameof(AutoHookParametersContent));
                }
            }
        }

        public AutoHookEntry()
        {
            CommandType = (int) ENAutomationCommandTypes.AutoHook;
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true,
            bool error = false)
        {
            // The index, safe-Z and error arguments are ignored; the only effect is this
            // assignment.
            GetActiveRunSettings().ActiveAutohookParameters = AutoHookParameters;
        }

        public override string ToString()
        {
            return $"Auto hook entry, {AutoHookParameters}";
        }
    }
}
