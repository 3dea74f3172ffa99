/*
 * Observable model of one slot in a matrix cell; each property raises PropertyChanged only when
 * its value actually changes. Changing IsSelected does three things. It reports the slot to
 * SingletonForMatrixSelection, recomputes the parent cell's IsSelected, and sets a selection
 * priority one above the highest in the parent's matrix, or 0 on deselection. ToString shows the
 * matrix name with a slot number formatted by SlotNumberConverter.
 */
using AutomationModel.Converters;
using AutomationModel.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Models
{
    public class SlotModel : SimpleINotifyPropertyChangedImplementation
    {
        private string _matrixName;
        private int _row;
        private bool _isTested;
        private bool _isSelected;
        private int _selectionPriority;
        /// <summary>
        /// Slots start enabled, so a new slot counts toward its parent's selection as soon as it is
        /// selected.
        /// </summary>
        private bool _isEnabled = true;
        private double _width;
        private double _height;

        /// <summary>
        /// This property can only be set inside the assembly, for example through Set.
        /// </summary>
        public MatrixCellModel Parent { get; internal set; }

        public string MatrixName
        {
            get { return _matrixName; }
            set
            {
                if (_matrixName != value)
                {
                    _matrixName = value;
                    OnPropertyChanged(nameof(MatrixName));
                }
            }
        }

        public int Row
        {
            get { return _row; }
            set
            {
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged(nameof(Row));
                }
            }
        }
 
        public bool IsTested
        {
            get { return _isTested; }
            set
            {
                if (_isTested != value)
                {
                    _isTested = value;
                    OnPropertyChanged(nameof(IsTested));
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));

                    // The field and its change notification come first. As a result, the parent
                    // recomputation below reads this slot's new IsSelected value.
                    SingletonForMatrixSelection.Instance.SelectCell(this);
                    UpdateParentAfterSettingSelection();

                    if (_isSelected)
                    {
                        UpdateSelectionPriotityWhenSelected();
                    }
                    else
                    {
                        UpdateSelectionPriotityWhenNotSelected();
                    }
                }
            }
        }
 
        public int SelectionPriority
        {
            get { return _selectionPriority; }
            set
            {
                if (_selectionPriority != value)
                {
                    _selectionPriority = value;
                    OnPropertyChanged(nameof(SelectionPriority));
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }
 
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }
 
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        /// <summary>
        /// Sets Row, then Parent. Unlike the IsSelected setter, this method never touches selection
        /// or priority.
        /// </summary>
        public virtual void Set(int row, int col, MatrixCellModel parent)
        {
            Row = row;
            Set(parent);
        }

        public void Set(MatrixCellModel parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The clone copies IsTested, IsEnabled, Row and Parent. MatrixName, selection, priority
        /// and size keep their defaults, and because IsSelected is never set, the selection side
        /// effects do not run.
        /// </summary>
        public virtual SlotModel Clone()
        {
            var rtn = new SlotModel
            {
                IsTested = this.IsTested,
                IsEnabled = this.IsEnabled
            };

            rtn.Set(this.Row, 0, this.Parent);

            return rtn;
        }

        public override string ToString()
        {
            // The converter receives Row and the singleton's NumberOfLeadframesInMagazine and uses
            // invariant culture, so the text does not depend on the UI culture.
            return $"{MatrixName} {new SlotNumberConverter().Convert(new object[] { Row, SingletonForMatrixSelection.Instance.NumberOfLeadframesInMagazine }, typeof(int), null, CultureInfo.InvariantCulture)}";
        }

        private void UpdateSelectionPriotityWhenSelected()
        {
            if ((Parent != null))
            {
                // The maximum is taken over the whole matrix, this slot included, so the newest
                // selection always ranks highest. For example, if the priorities are 0, 3 and 1,
                // this slot gets 4.
                SelectionPriority = Parent.Matrix.Max(new Func<SlotModel, int>(m => { return m.SelectionPriority; })) + 1;
            }
        }

        private void UpdateSelectionPriotityWhenNotSelected()
        {
            SelectionPriority = 0;
        }

        private void UpdateParentAfterSettingSelection()
        {
            if ((Parent != null))
            {
                // The parent cell counts as selected when at least one enabled slot is selected;
                // selected slots that are disabled do not count.
                Parent.IsSelected = Parent.Matrix.Exists(c => (c.IsEnabled && c.IsSelected));
            }
        }
    }
}
