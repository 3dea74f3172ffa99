/*
 * Runs an editable automation step that hands off to image processing on its indexed parent. It
 * passes the caller's safe-Z flag and whether sub containers are included.
 */
using System;

namespace AutomationModel.Entries
{
    [Serializable]
    public class ExecuteCombinedFiducialsEntry : AutomationEntry
    {
        [System.Xml.Serialization.XmlIgnore()]
        public override bool SupportEditAction => true;

        /// <summary>
        /// Sub containers are included by default.
        /// </summary>
        private bool _includeSubContainers = true;
        public bool IncludeSubContainers
        {
            get { return _includeSubContainers; }
            set
            {
                if (_includeSubContainers != value)
                {
                    _includeSubContainers = value;
                    OnPropertyChanged(nameof(IncludeSubContainers));
                }
            }
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Uses indexedentry.Parent rather than this entry's own Parent, so indexedentry must
            // be non-null. The last two flags are fixed at false and true.
            indexedentry.Parent.ExecuteImageProcessing(useSafeZHeight, IncludeSubContainers, false, true);
        }

        public override string ToString()
        {
            return $"Execute combined fiducials and image processing entry. Include sub containers {IncludeSubContainers}";
        }

        [System.Xml.Serialization.XmlIgnore()]
        public override string TypeName => Resources.ExecuteCombinedFiducials;
    }
}
