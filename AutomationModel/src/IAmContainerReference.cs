/*
 * Contract for an entry that wraps an AutomationEntryContainer. It exposes the child entry list
 * and its collection-changed event, a start position, and an expanded flag. It also covers repeat
 * counting through get, reset, set and end-of-repeat calls, lookup of a fiducial entry by name,
 * and preparation of the container lists and image processing. SetCurrentRepeatNr returns a string
 * and AddAutomationEntry an int. Both optional parameters of AddAutomationEntry have defaults, so
 * a caller may pass only the entry.
 */
using System.Collections.Generic;
using WELRORA.CondorSigma;
using AutomationModel.Entries;
using WELRORA.UtilsManaged;
using System.Collections.Specialized;

namespace AutomationModel
{
    public interface IAmContainerReference
    {
        void PrepareContainer(Position pos);
        Position GetStartPosition();
        bool IsExpanded { get; set; }
        bool SupportsAdd();
        AutomationEntryContainer GetContainer();
        int GetNrOfRepeats();
        void ResetRepeatNr();
        bool EndRepeatingExecution();
        string SetCurrentRepeatNr(int repeatNr);
        int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false);
        void PrepareImageProcessing();
        SetFiducialEntry GetFiducial(string name);
        List<AutomationEntry> AutomationEntries { get; }
        bool IsFiducial();
        event NotifyCollectionChangedEventHandler CollectionChanged;
        void LoadContainerLists();
        /// <summary>
        /// Takes the exception and answers with a bool. The name says whether it may be swallowed
        /// so work can move on to the next leadframe.
        /// </summary>
        bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex);
    }
}
