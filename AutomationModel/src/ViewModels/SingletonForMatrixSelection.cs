/*
 * A single shared object tracks selection in a matrix selector view. It records which slot cell is
 * active, how many slots and cells are selected, and whether those counts have reached the
 * selectable totals. SetViewModel attaches a ViewModelMatrixSelector and sets both counts to zero;
 * SelectCell and the slot-button command then pass selections to that selector and update the
 * counts. The count and total setters also raise notifications for the matching
 * SlotSelectionComplete or CellSelectionComplete flag, so bindings to those computed flags refresh
 * when either side of the comparison changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
  /// <summary>
  /// Sealed class SingletonForMatrixSelection
  /// </summary>
  public sealed class SingletonForMatrixSelection : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation
  {
    #region singletonImplementation
    /// <summary>
    /// Created once when the class is initialized and shared through this property; the constructor
    /// is public, so separate instances can still be created.
    /// </summary>
    public static SingletonForMatrixSelection Instance { get; } = new SingletonForMatrixSelection();
    #endregion

    #region privateClassMembers
    /// <summary>
    /// Set by SetViewModel. SelectCell and the slot command use it to pass on selections and to
    /// read the slot and nested matrices.
    /// </summary>
    private ViewModelMatrixSelector _matrixSelector;
    private Models.SlotModel _selectedCellForSlots;
    private int _countSelectedSlots;
    private int _numberOfSelectableSlots;
    private int _numberOfSelectableCells;
    private int _numberOfLeadframesInMagazine;
    private int _countSelectedCells;
    private bool _checkSlotSelectionComplete;
    private bool _checkCellSelectionComplete;
    #endregion

    #region publicProperties
    /// <summary>
    /// Gets or sets the selected cell for slots
    /// </summary>
    public Models.SlotModel SelectedCellForSlots
    {
      get
      {
        return _selectedCellForSlots;
      }
      set
      {
        // Raises a notification on every assignment, even when the same cell is set again, unlike
        // the count setters, which notify only on change.
        _selectedCellForSlots = value;
        OnPropertyChanged(nameof(SelectedCellForSlots));
      }
    }

    /// <summary>
    /// Gets or sets the count selected slots
    /// </summary>
    public int CountSelectedSlots
    {
      get
      {
        return _countSelectedSlots;
      }
      set
      {
        // Also notifies SlotSelectionComplete, because that flag is computed from this count.
        if (_countSelectedSlots != value)
        {
          _countSelectedSlots = value;
          OnPropertyChanged(nameof(CountSelectedSlots));
          OnPropertyChanged(nameof(SlotSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Gets or sets the number of selectable slots
    /// </summary>
    public int NumberOfSelectableSlots
    {
      get
      {
        return _numberOfSelectableSlots;
      }
      set
      {
        // Also notifies SlotSelectionComplete, because a new total can change the result of the
        // comparison.
        if (_numberOfSelectableSlots != value)
        {
          _numberOfSelectableSlots = value;
          OnPropertyChanged(nameof(NumberOfSelectableSlots));
          OnPropertyChanged(nameof(SlotSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Gets or sets the number of selectable cells
    /// </summary>
    public int NumberOfSelectableCells
    {
      get
      {
        return _numberOfSelectableCells;
      }
      set
      {
        if (_numberOfSelectableCells != value)
        {
          _numberOfSelectableCells = value;
          OnPropertyChanged(nameof(NumberOfSelectableCells));
          OnPropertyChanged(nameof(CellSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Takes part in no completion check, so only its own notification is raised.
    /// </summary>
    public int NumberOfLeadframesInMagazine
    {
      get
      {
        return _numberOfLeadframesInMagazine;
      }
      set
      {
        if (_numberOfLeadframesInMagazine != value)
        {
          _numberOfLeadframesInMagazine = value;
          OnPropertyChanged(nameof(NumberOfLeadframesInMagazine));
        }
      }
    }

    /// <summary>
    /// Gets or sets the count selected cells
    /// </summary>
    public int CountSelectedCells
    {
      get
      {
        return _countSelectedCells;
      }
      set
      {
        // Also notifies CellSelectionComplete, for example a change from 3 to 4 of 4 selectable
        // cells turns that flag true.
        if (_countSelectedCells != value)
        {
          _countSelectedCells = value;
          OnPropertyChanged(nameof(CountSelectedCells));
          OnPropertyChanged(nameof(CellSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Gets or sets the check slot selection complete
    /// </summary>
    public bool CheckSlotSelectionComplete
    {
      get
      {
        return _checkSlotSelectionComplete;
      }
      set
      {
        if (_checkSlotSelectionComplete != value)
        {
          _checkSlotSelectionComplete = value;
          OnPropertyChanged(nameof(CheckSlotSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Gets or sets the check cell selection complete
    /// </summary>
    public bool CheckCellSelectionComplete
    {
      get
      {
        return _checkCellSelectionComplete;
      }
      set
      {
        if (_checkCellSelectionComplete != value)
        {
          _checkCellSelectionComplete = value;
          OnPropertyChanged(nameof(CheckCellSelectionComplete));
        }
      }
    }

    /// <summary>
    /// Gets the value indicating whether slot selection complete
    /// </summary>
    public bool SlotSelectionComplete => (CountSelectedSlots == NumberOfSelectableSlots);

    /// <summary>
    /// Gets the value indicating whether cell selection complete
    /// </summary>
    public bool CellSelectionComplete => (CountSelectedCells == NumberOfSelectableCells);

    /// <summary>
    /// Gets the select slot button clicked command
    /// </summary>
    public ICommand SelectSlotButtonClickedCommand { get; private set; }
    #endregion

    #region constructors
    public SingletonForMatrixSelection()
    {
      // SelectSlotButtonClicked runs here once and returns the action the command executes. The
      // string is the command name, built from the class and method names.
      SelectSlotButtonClickedCommand = new DelegateCommand(SelectSlotButtonClicked(), $"{nameof(SingletonForMatrixSelection)}.{nameof(SelectSlotButtonClicked)}", true);
    }
    #endregion

    #region publicMethods =======
    /// <summary>
    /// Sets the view model
    /// </summary>
    public void SetViewModel(ViewModelMatrixSelector matrixSelector)
    {
      // Both counts go back to 0, so each completion flag is true only while its selectable total
      // is also 0; for example, 0 of 12 selectable cells gives false.
      _matrixSelector = matrixSelector;
      CountSelectedCells = 0;
      CountSelectedSlots = 0;
    }

    /// <summary>
    /// Selects the cell
    /// </summary>
    public void SelectCell(Models.SlotModel cell)
    {
      // First case: the cell belongs to the slot matrix, which is detected by a matching
      // MatrixName on the first slot entry. The cell becomes the active one and is passed to the
      // selector. CountSelectedSlots is then set to the number of slots with IsSelected set. A
      // null Matrix leaves the count unchanged.
      if (_matrixSelector?.Slots?.Matrix?.FirstOrDefault()?.MatrixName is string matrixName && (cell != null) && (cell.MatrixName == matrixName))
      {
        SelectedCellForSlots = cell;
        _matrixSelector.SlotSelected(cell);
        if (_matrixSelector.Slots != null)
        {
          var nSelectedSlots = _matrixSelector.Slots.Matrix?.Count((Models.SlotModel s) => s.IsSelected);
          if (nSelectedSlots.HasValue)
          {
            var nSelectedSlots_ = nSelectedSlots.GetValueOrDefault();
            CountSelectedSlots = nSelectedSlots_;
          }
        }
      }
      else if (cell is Models.CellModel cellModel && (_matrixSelector != null) && (_matrixSelector.CellSelectionModeEnabled == false))
      {
        // Second case: a CellModel inside a MatrixCellModel while cell selection mode is off. The
        // clicked cell's IsSelected value is copied to a whole row, a whole column or every cell.
        // Row mode is checked first, then column mode, then all mode. Disabled cells keep their
        // state.
        if (cellModel.Parent is Models.MatrixCellModel parent)
        {
          if (_matrixSelector.RowSelectionModeEnabled == true)
          {
            // For example, selecting a cell in row 2 sets IsSelected on every enabled entry whose
            // Row is 2.
            List<Models.SlotModel> cells = parent.Matrix.FindAll((c) => c.Row == cell.Row);
            if (cells != null)
            {
              foreach (var c in cells)
              {
                if (c.IsEnabled == true)
                {
                  c.IsSelected = cell.IsSelected;
                }
              }
            }
          }
          else if (_matrixSelector.ColSelectionModeEnabled)
          {
            // Column mode reads Col through a cast to CellModel, because the matrix holds
            // SlotModel entries.
            List<Models.SlotModel> cells = parent.Matrix.FindAll((c) => (c as Models.CellModel)?.Col == cellModel.Col);
            if (cells != null)
            {
              foreach (var c in cells)
              {
                if (c.IsEnabled == true)
                {
                  c.IsSelected = cell.IsSelected;
                }
              }
            }
          }
          else if (_matrixSelector.AllSelectionModeEnabled)
          {
            if (parent.Matrix.Count > 0)
            {
              foreach (var c in parent.Matrix)
              {
                if (c.IsEnabled == true)
                {
                  c.IsSelected = cell.IsSelected;
                }
              }
            }
          }
        }
      }
      // After either case, and also when neither applies, CountSelectedCells is counted again from
      // scratch. The slot matrix items are used when Slots exists, and the nested matrix items
      // otherwise. Only entries that are both selected and enabled are counted.
      if (_matrixSelector.Slots != null)
      {
        var nSelectedCells = AutomationModel.Helpers.MatrixSelectorHelpers.GetSlotMatrixItems(_matrixSelector.Slots)?.Count((c) => (c.IsSelected == true) && (c.IsEnabled == true));
        if (nSelectedCells.HasValue)
        {
          var nSelectedCells_ = nSelectedCells.GetValueOrDefault();
          CountSelectedCells = nSelectedCells_;
        }
      }
      else
      {
        var nSelectedCells = AutomationModel.Helpers.MatrixSelectorHelpers.GetMatrixItems(_matrixSelector.NestedMatrix)?.Count((c) => (c.IsSelected == true) && (c.IsEnabled == true));
        if (nSelectedCells.HasValue)
        {
          var nSelectedCells_ = nSelectedCells.GetValueOrDefault();
          CountSelectedCells = nSelectedCells_;
        }
      }
    }
    #endregion

    #region privateMethods ======
    /// <summary>
    /// Selects the slot button clicked
    /// </summary>
    private Action<object> SelectSlotButtonClicked()
    {
      // The action ignores parameters that are not a SlotModel. For a slot, it sets the active
      // cell and passes it to the selector, but does not count slots or cells again as SelectCell
      // does.
      return new Action<object>(x =>
      {
        if (x is Models.SlotModel slot)
        {
          SelectedCellForSlots = slot;
          _matrixSelector.SlotSelected(slot);
        }
      });
    }
    #endregion
  }
}
