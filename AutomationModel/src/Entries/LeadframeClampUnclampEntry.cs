/*
 * Holds three clamp flags for the leadframe workholder and applies all of them in one automation
 * step. Each flag is a bindable property that raises a change notification only when its value
 * really changes. Execute reaches the workholder through the tester and sets the grippers, then
 * the mask, then the vacuum. A flag that is false is sent as false, so that clamp is released
 * rather than left as it was.
 */
using System;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    [Serializable]
    public class
        LeadframeClampUnclampEntry : AutomationEntry
    {
        /// <summary>
        /// These fields default to false, so a new entry that is never edited unclamps all three
        /// when executed.
        /// </summary>
        private bool _clampGripper;
        private bool _clampMask;
        private bool _clampVacuum;

        public LeadframeClampUnclampEntry()
        {
        }

        /// <inheritdoc />
        [XmlIgnore]
        public override string TypeName => Resources.Leadframe_clamp;

        /// <inheritdoc />
        [XmlIgnore]
        public override bool SupportEditAction => true;

        public bool ClampGripper
        {
            get => _clampGripper;
            set
            {
                if (_clampGripper == value)
                {
                    return;
                }
                _clampGripper = value;
                OnPropertyChanged("ClampGripper");
            }
        }

        public bool ClampMask
        {
            get => _clampMask;
            set
            {
                if (_clampMask == value)
                {
                    return;
                }
                _clampMask = value;
                OnPropertyChanged("ClampMask");
            }
        }

        public bool ClampVacuum
        {
            get => _clampVacuum;
            set
            {
                if (_clampVacuum == value)
                {
                    return;
                }
                _clampVacuum = value;
                OnPropertyChanged("ClampVacuum");
            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The tester is cast to IServicesForAutomation, so a tester without that interface
            // throws InvalidCastException before anything moves.
            IWorkholderForLeadframes workholderForLeadframes = ((IServicesForAutomation)GetTester()).WorkholderForLeadframes;

            // Each call gets its flag exactly as stored, with no check of the workholder's current
            // state.
            workholderForLeadframes.ClampGrippers(ClampGripper);
            workholderForLeadframes.ClampMask(ClampMask);
            workholderForLeadframes.ClampLeadframeWithVacuum(ClampVacuum);
        }

        public override string ToString()
        {
            return string.Format("Leadframe clamp/unclamp entry, Clamp gripper: {0}, Clamp mask: {1}, Clamp vacuum: {2}",
                ClampGripper, ClampMask, ClampVacuum);
        }
    }
}
