/*
 * Flattens a tree of matrix cells into the plain slots a selection covers. The public methods walk
 * the top level of a matrix. A row that matches the given slot is handled specially, and any
 * nested MatrixCellModel is handed to GetMatrixCellItems, which collects every leaf slot beneath
 * it. GetSlotMatrixItems adds selection filtering at the top level only.
 */
using AutomationModel.Models;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SigmaInterfaces;
using System.Windows;
using AutomationModel.Entries;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Helper functions for indexedautomations and -entries, as it became confusing to have these methods inside the indexed classes.
    /// </summary>
    /// <remarks></remarks>
    public static class MatrixSelectorHelpers
    {
        #region Private Methods. These may only be used in this class.

        private static List<SlotModel> GetDeepestMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot)
        {
            if (matrix == null || matrix.Matrix == null)
            {
                return null;
            }

            if (matrix.Parent == null)
            {
                return matrix.Matrix;
            }

            if (matrix.Matrix?.FirstOrDefault() is MatrixCellModel nextmatrixcell)
            {
                return GetDeepestMatrixItems(nextmatrixcell, selectedSlot);
            }

            if (matrix.Parent.IsSlotSelector)
            {
                var matchingslot = matrix.Parent.Matrix?.FirstOrDefault(s => s.Row == selectedSlot.Row);
                if (matchingslot == null)
                {
                    return null;
                }

                return new List<SlotModel>() { matchingslot };
            }

            return matrix.Parent.Matrix;
        }

        /// <summary>
        /// Depth-first, so leaves keep their tree order; nested cells are never added themselves,
        /// and the IsSelected flags of the leaves are not checked here.
        /// </summary>
        private static void GetMatrixCellItems(MatrixCellModel matrix, List<SlotModel> selectedCells)
        {

            foreach (var item in matrix.Matrix)
            {
                if (item is MatrixCellModel cell)
                {
                    GetMatrixCellItems(cell, selectedCells);
                }
                else
                {
                    selectedCells.Add(item);
                }
            }

        }

        #endregion

        #region Public Methods.

        /// <summary>
        /// Checks if we should select the slots contained in a slot
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="selectedSlot"></param>
        /// <returns></returns>
        public static List<SlotModel> GetMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot = null)
        {
            List<SlotModel> selectedCells = new List<SlotModel>();

            // Rows are compared only by Row, so every item with the selected slot's row counts as
            // a match.
            foreach (var item in matrix.Matrix)
            {
                if (selectedSlot != null && selectedSlot.Row == item.Row)
                {
                    // A matching sub-matrix adds all of its leaves, and the loop then goes on
                    // through the later items.
                    if (item is MatrixCellModel submatrix)
                    {
                        GetMatrixCellItems(submatrix, selectedCells);
                    }
                    else
                    {
                        selectedCells.Add(item);
                        // The early return keeps the slots gathered before the match and drops the
                        // ones after it. With plain rows 1, 2 and 3 and a selected slot in row 2,
                        // the result is rows 1 and 2.
                        return selectedCells;
                    }
                }
                else
                {
                    if (item is MatrixCellModel cell)
                    {
                        GetMatrixCellItems(cell, selectedCells);
                    }
                    else
                    {
                        selectedCells.Add(item);
                    }
                }
            }
            return selectedCells;
        }

        public static List<SlotModel> GetSlotMatrixItems(MatrixCellModel matrix, SlotModel selectedSlot = null)
        {
            List<SlotModel> selectedCells = new List<SlotModel>();

            foreach (var item in matrix.Matrix)
            {
                // The row match applies only while the given slot is itself selected. Otherwise
                // its row is handled like any other item and is kept only if that item is
                // selected.
                if (selectedSlot != null && selectedSlot.Row == item.Row && selectedSlot.IsSelected)
                {
                    if (item is MatrixCellModel submatrix)
                    {
                        GetMatrixCellItems(submatrix, selectedCells);
                    }
                    else
                    {
                        selectedCells.Add(item);
                        return selectedCells;
                    }
                }
                else
                {
                    // Unselected top-level items are dropped along with everything nested in them.
                    // Inside a kept cell, every leaf is still collected.
                    if (!item.IsSelected)
                    {
                        continue;
                    }

                    if (item is MatrixCellModel cell)
                    {
                        GetMatrixCellItems(cell, selectedCells);
                    }
                    else
                    {
                        selectedCells.Add(item);
                    }
                }
            }
            return selectedCells;
        }
        #endregion

    }
}
