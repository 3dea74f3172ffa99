using AutomationModel.Entries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.Wpf.MVVM;
using IndexedAutomationEntry = AutomationModel.Entries.IndexedAutomationEntry;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Enumerates from the first item of the automation's ContainerItems; MoveNext never advances, so
  /// it only reports whether Current is set.
  /// </summary>
  public class IndexedAutomationEnumerator : IEnumerator<IndexedAutomationEntry>
  {
    public IndexedAutomationEnumerator(IndexedAutomation indexedautomation)
    {
      this._indexedautomation = indexedautomation;
      this._currentindexedcontainer = indexedautomation;
    }

    private AutomationModel.Entries.IndexedAutomation _indexedautomation;
    private IndexedAutomationEntryContainer _currentindexedcontainer;

    public IndexedAutomationEntry Current 
    {
      get; 
      set; 
    }

    object System.Collections.IEnumerator.Current 
    {
      get { return Current; }
    }

    public void Dispose()
    {
      // Disposing the enumerator also disposes the automation it walks, so the automation must not
      // be used after a foreach over it ends.
      this._indexedautomation?.Dispose();
    }

    /// <summary>
    /// Returns true while Current is non-null without moving it; a null Current resets to the first
    /// container item and returns false, so a loop over this enumerator stops only when that first
    /// item is null.
    /// </summary>
    public bool MoveNext()
    {
      if (this.Current == null)
      {
        Reset();
        return false;
      }

      return true;
    }

    public void Reset()
    {
      this._currentindexedcontainer = this._indexedautomation;
      this.Current = this._currentindexedcontainer?.ContainerItems?.FirstOrDefault();
    }
  }

  public class ItemSelectionChangedEventArgs : EventArgs
  {
    public List<IndexedAutomationEntry> NewSelection
    {
      get;
      private set;
    }

    public ItemSelectionChangedEventArgs(List<IndexedAutomationEntry> newSelection)
    {
      this.NewSelection = newSelection;
    }
  }
}
