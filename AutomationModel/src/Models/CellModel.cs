using System.Globalization;
using AutomationModel.Converters;

namespace AutomationModel.Models
{
    /// <summary>
    /// A cell in a matrix, with a row from SlotModel and a column added here.
    /// </summary>
    public class CellModel : SlotModel
    {
        #region  public properties

        public int Col
        {
            get => _col;
            set
            {
                if (_col != value)
                {
                    _col = value;
                    OnPropertyChanged(nameof(Col));
                }
            }
        }

        #endregion

        #region public methods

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
        /// <returns>The clone.</returns>
        public override SlotModel Clone()
        {
            var clone = new CellModel { IsTested = IsTested, IsEnabled = IsEnabled };
            clone.Set(Row, Col, Parent);
            return clone;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            //let op , index +1 voor gebruiker
            var addOne = new AddOneToDisplayedIntegerValueConverter();

            return $"X={addOne.Convert(Col, typeof(int), null, CultureInfo.InvariantCulture)?.ToString()}," + $"Y={addOne.Convert(Row, typeof(int), null, CultureInfo.InvariantCulture)?.ToString()}" + $"" + $", priority: {SelectionPriority}";
        }

        #endregion

        #region private fields

        private int _col;

        #endregion
    }
}
