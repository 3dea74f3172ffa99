namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Keeps track of the open automation windows: a run window and an edit window exclude each
    /// other, and only one edit window may be open. The state is shared by every instance.
    /// </summary>
    public class HelperClassToKeepTrackOfOpenAutomationWindows
    {
        private static readonly object _lock = new object();
        private static bool _anAutomationEditWindowOpen;

        /// <summary>
        /// True while the run window of an automation is open.
        /// </summary>
        public bool AnAutomationRunWindowOpen
        {
            get { return ServicesToRunAutomation.RunWindowActive(); }
        }

        /// <summary>
        /// True while an automation edit window is open.
        /// </summary>
        public bool AnAutomationEditWindowOpen
        {
            get
            {
                lock (_lock)
                {
                    return _anAutomationEditWindowOpen;
                }
            }
            set
            {
                lock (_lock)
                {
                    _anAutomationEditWindowOpen = value;
                }
            }
        }

        /// <summary>
        /// Marks an edit window as open. Returns whether one was already open before.
        /// </summary>
        public bool TestAndSetAnAutomationEditWindowOpen()
        {
            lock (_lock)
            {
                bool wasOpen = _anAutomationEditWindowOpen;
                _anAutomationEditWindowOpen = true;
                return wasOpen;
            }
        }
    }
}
