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
  /// Enumerates the items of the automation's ContainerItems in order, starting from the first one.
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
    private int _position = -1;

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
      // The automation belongs to the caller and stays usable after a foreach over it ends.
      this.Current = null;
    }

    /// <summary>
    /// Moves Current to the next container item; returns false once all items have been visited.
    /// </summary>
    public bool MoveNext()
    {
      var items = this._currentindexedcontainer?.ContainerItems;
      if (items == null || ++this._position >= items.Count())
      {
        this.Current = null;
        return false;
      }

      this.Current = items.ElementAt(this._position);
      return true;
    }

    public void Reset()
    {
      this._currentindexedcontainer = this._indexedautomation;
      this._position = -1;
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
