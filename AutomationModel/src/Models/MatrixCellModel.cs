/*
 * Models a cell that holds its own grid of child slots, filled in a chosen row and column order
 * and sized by dividing the matrix size. FillMatrixCells or FillMatrixSlots fills the grid, either
 * from a template matrix cell or by instantiating a SlotModel type. Every child's position and
 * parent are set through Set. Setting MatrixWidth or MatrixHeight then spreads that size evenly
 * over the children. Clone copies the whole tree of children recursively.
 */
using System;
using System.Collections.Generic;


namespace AutomationModel.Models
{
    /// <summary>
    /// Being a CellModel itself, a matrix cell can sit inside another matrix as a child, which
    /// allows nested grids.
    /// </summary>
    public class MatrixCellModel : CellModel
    {
        #region  public properties

        /// <summary>
        /// The setter calls SetWidth even when the value is unchanged, so assigning the same width
        /// again after filling still resizes the children.
        /// </summary>
        public double MatrixWidth
        {
            get => _matrixWidth;
            set
            {
                if (_matrixWidth != value)
                {
                    _matrixWidth = value;
                    OnPropertyChanged(nameof(MatrixWidth));
                }

                // Each child gets an equal share of the width, for example 300 over 3 Cols gives
                // every child a Width of 100.
                SetWidth();
            }
        }
        
        /// <summary>
        /// Same pattern as MatrixWidth, but divided by Rows, for example 200 over 4 rows gives each
        /// child a Height of 50.
        /// </summary>
        public double MatrixHeight
        {
            get => _matrixHeight;
            set
            {
                if (_matrixHeight != value)
                {
                    _matrixHeight = value;
                    OnPropertyChanged(nameof(MatrixHeight));
                }

                SetHeight();
            }
        }

        /// <summary>
        /// Gets the matrix.
        /// </summary>
        /// <value>
        /// The matrix.
        /// </value>
        public List<SlotModel> Matrix { get; } = new List<SlotModel>();

        /// <summary>
        /// Changing Rows only raises a notification and does not rebuild Matrix; the value is used
        /// as the divisor in SetHeight.
        /// </summary>
        public int Rows
        {
            get => _rows;
            set
            {
                if (_rows != value)
                {
                    _rows = value;
                    OnPropertyChanged(nameof(Rows));
                }
            }
        }

        public int Cols
        {
            get => _cols;
            set
            {
                if (_cols != value)
                {
                    _cols = value;
                    OnPropertyChanged(nameof(Cols));
                }
            }
        }


        /// <summary>
        /// Copied along with the other flags by Clone.
        /// </summary>
        public bool IsSlotSelector
        {
            get => _isSlotSelector;
            set
            {
                if (_isSlotSelector != value)
                {
                    _isSlotSelector = value;
                    OnPropertyChanged(nameof(IsSlotSelector));
                }
            }
        }

        #endregion

        private void SetWidth()
        {
            // Skipped when there are no children or Cols is 0, which avoids a division by zero.
            if (Matrix != null && Matrix.Count > 0 && Cols > 0)
            {
                foreach (SlotModel c in Matrix)
                {
                    c.Width = MatrixWidth / Cols;
                }
            }
        }

        private void SetHeight()
        {
            // Skipped when there are no children or Rows is 0, so no Height is computed from a
            // zero divisor.
            if (Matrix != null && Matrix.Count > 0 && Rows > 0)
            {
                foreach (SlotModel c in Matrix)
                {
                    c.Height = MatrixHeight / Rows;
                }
            }
        }

        /// <summary>
        /// Fills the matrix slots.
        /// </summary>
        /// <param name="rows">The rows.</param>
        public void FillMatrixSlots(int rows, Type celltype,MatrixCellModel matrix)
        {
            // Builds a single column of rows entries, filled in forward order in both directions.
            FillMatrixCells(rows, 1, false, false, celltype, matrix);
        }

        /// <summary>
        /// Fills the matrix.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="cols">The cols.</param>
        public void FillMatrixCells(int rows, int cols, bool oppositeRows, bool oppositeCols, Type celltype, MatrixCellModel matrix)
        {
            // The check runs even when a template matrix is given, although only the instantiating
            // branch below uses celltype.
            if (celltype == null)
            {
                throw new ArgumentException("Cell type cannot be null!");
            }

            // Existing Matrix entries are not removed, so a second call appends another full set
            // of children.
            Rows = rows;
            Cols = cols;

            // The step is -1 for reversed order, so the loops below count down from the last index
            // to 0 instead of up from 0.
            var addrow = oppositeRows ? -1 : 1;
            var addcol = oppositeCols ? -1 : 1;

            if (matrix != null)
            {
                // With rows 2, cols 3 and oppositeRows true, children are added in the order
                // (1,0),(1,1),(1,2),(0,0),(0,1),(0,2).
                for (var r = !oppositeRows ? 0 : rows - 1; !oppositeRows ? r < rows : r >= 0; r += addrow)
                {
                    for (var c = !oppositeCols ? 0 : cols - 1; !oppositeCols? c < cols :c >= 0; c += addcol)
                    {
                        // The given template instance itself becomes the child at position (0,0),
                        // and every other position receives a clone of it. In reversed order, the
                        // clones made before (0,0) is reached are copied from the template while
                        // it still has its old position.
                        var clone = r == 0 && c == 0 ? matrix : matrix.Clone();
                        clone.Set(r, c, this);
                        Matrix.Add(clone);
                    }
                }
            }

            else if (Activator.CreateInstance(celltype) is SlotModel c)
            {
                // One instance of celltype is created as a template and cloned for each position.
                // Each clone also receives this matrix's MatrixName. Activator.CreateInstance
                // throws on its own if the type cannot be instantiated.
                for (var row = !oppositeRows ? 0 : rows - 1; !oppositeRows ? row < rows : row >= 0; row += addrow)
                {
                    for (var col = !oppositeCols ? 0 : cols - 1; !oppositeCols ? col < cols : col >= 0; col += addcol)
                    {
                        var clone = c.Clone();
                        clone.Set(row, col, this);
                        clone.MatrixName = MatrixName;
                        Matrix.Add(clone);
                    }
                }
            }
            else
            {
                // Reached when the created instance is not a SlotModel.
                throw new ArgumentException($"Cell type '{celltype.Name}' not supported. Celltype can only be {typeof(SlotModel)}, {typeof(CellModel)} or {typeof(MatrixCellModel)}");
            }
        }

        /// <summary>
        /// Sets the position and the parent of the cell.
        /// </summary>
        public override void Set(int row, int col, MatrixCellModel parent)
        {
            Row = row;
            Col = col;
            Parent = parent;
        }

        /// <summary>
        /// Creates a clone.
        /// </summary>
        /// <returns></returns>
        public override SlotModel Clone()
        {
            // Name, grid size and flags are copied, but MatrixWidth and MatrixHeight are not.
            MatrixCellModel clone = new MatrixCellModel { MatrixName = MatrixName, Rows = Rows, Cols = Cols, IsEnabled = IsEnabled, IsTested = IsTested, IsSlotSelector = IsSlotSelector};
            clone.Set(Row, Col, Parent);
            
            // Each child is cloned recursively and handed the new clone through its
            // single-argument Set before being added, so the copy gets its own children.
            foreach (var c in Matrix)
            {
                var columnclone = c.Clone();
                columnclone.Set(clone);
                clone.Matrix.Add(columnclone);
            }

            return clone;
        }

        #region private fields

        private double _matrixWidth;
        private double _matrixHeight;
        private int _rows;
        private int _cols;
        private bool _isSlotSelector;

        #endregion
    }
}
