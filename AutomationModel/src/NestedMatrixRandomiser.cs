/*
 * Picks random cells across a chain of nested matrices. The constructor builds every combination
 * of one candidate cell per ancestor matrix, then drops combinations that a same-named sibling has
 * already recorded. Randomise picks one remaining combination, widens whole-row or whole-column
 * selections into several cells, and records each cell on its ancestor's Locations list. While
 * combinations are checked or stored, each ancestor's Matrix.CurrentActiveColumn and
 * CurrentActiveRow are overwritten; StoreLocation resets them to 0, but the constructor's checks
 * leave them at the last combination tested.
 */
using System.Collections.Generic;
using System.Linq;
using AutomationModel.Entries;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    /// <summary>
    /// X is a zero-based column index and Y a zero-based row index; -2 in either is a marker for
    /// alternating columns or rows, not an index.
    /// </summary>
    public struct MatrixLocation
    {
        public MatrixLocation(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class NestedMatrixRandomiser
    {
        private List<MatrixElementEntry> ancestorElements;

        /// <summary>
        /// Each inner list holds one location per ancestor, in the same order as ancestorElements.
        /// It starts as one empty combination so that the first ExpandLocations call yields one
        /// single-cell list per candidate cell of the first ancestor.
        /// </summary>
        private List<List<MatrixLocation>> availableLocations = new List<List<MatrixLocation>>
                {
                    new List<MatrixLocation>()
                };

        public NestedMatrixRandomiser(MatrixElementEntry matrixElement)
        {
            ancestorElements = matrixElement.GetAncestorElements();

            foreach (MatrixElementEntry ancestor in ancestorElements)
            {
                // Each pass multiplies the count: ancestors with 2 and 3 candidate cells give 2 ×
                // 3 = 6 combinations.
                availableLocations = ExpandLocations(availableLocations, AvailableLocationsForMatrix(ancestor));
            }

            List<List<MatrixLocation>> unavailableLocations = new List<List<MatrixLocation>>();
            foreach (List<MatrixLocation> location in availableLocations)
            {
                if (AlreadySelectedInSibling(ancestorElements, location))
                {
                    unavailableLocations.Add(location);
                }
            }

            // Matches are collected first and removed afterwards, because removing from
            // availableLocations inside its own foreach would throw. Contains compares the list
            // instances, which works because unavailableLocations holds the same list objects.
            availableLocations.RemoveAll(l => unavailableLocations.Contains(l));
        }

        public void Randomise()
        {
            // The chosen combination is not removed from availableLocations.
            List<MatrixLocation> randomLocation = GetRandomLocation();
            List<List<MatrixLocation>> matrixLocations = new List<List<MatrixLocation>> { new List<MatrixLocation>() };


            for (int i = 0; i < randomLocation.Count; i++)
            {
                List<MatrixLocation> locations = new List<MatrixLocation>();
                // Column 0 is tested before Row 0, so an element with both set to 0 keeps only the
                // chosen row and spans all columns. For example, with NrColumns 3 and chosen Y 1,
                // this yields (0,1), (1,1) and (2,1). The X picked at random is discarded.
                if (ancestorElements[i].Column == 0) // all columns
                {
                    for (int j = 0; j < ancestorElements[i].Matrix.NrColumns; j++)
                    {
                        locations.Add(new MatrixLocation
                                      {
                                          X = j,
                                          Y = randomLocation[i].Y
                                      });
                    }
                }
                else if (ancestorElements[i].Row == 0) // all rows
                {
                    for (int j = 0; j < ancestorElements[i].Matrix.NrRows; j++)
                    {
                        locations.Add(new MatrixLocation
                                      {
                                          X = randomLocation[i].X,
                                          Y = j
                                      });
                    }
                }
                else if (ancestorElements[i].Column == -2) // Alternating columns
                {
                    // Keeps the chosen row but stores -2 as the column, so a single marker
                    // location stands for all alternating columns.
                    locations.Add(new MatrixLocation
                                  {
                                      X = -2,
                                      Y = randomLocation[i].Y
                                  });
                }
                else if (ancestorElements[i].Row == -2) // Alternating rows
                {
                    locations.Add(new MatrixLocation
                                  {
                                      X = randomLocation[i].X,
                                      Y = -2
                                  });
                }
                else // one row & one column
                {
                    locations.Add(randomLocation[i]);
                }

                // Every cell produced for this ancestor is combined with every combination built
                // so far. Three column cells followed by one single cell give three combinations,
                // and each one is stored.
                matrixLocations = ExpandLocations(matrixLocations, locations);
            }

            foreach (List<MatrixLocation> l in matrixLocations)
            {
                StoreLocation(l);
            }
        }

        private List<MatrixLocation> GetRandomLocation()
        {
            if (availableLocations.Count == 0)
            {
                // Thrown when siblings have already taken every combination, or when an ancestor
                // offered no candidate cells.
                throw new RunAutomationException("There are no more possible random locations.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            int randomLocationIndex = Utils.Random.Next(availableLocations.Count);
            return availableLocations[randomLocationIndex];
        }

        /// <summary>
        /// For each ancestor, the Matrix's active column and row are set to this combination while
        /// its Locations list is read and extended, then all of them are set back to 0.
        /// </summary>
        private void StoreLocation(List<MatrixLocation> location)
        {
            for (int i = 0; i < ancestorElements.Count; i++)
            {
                ancestorElements[i].Matrix.CurrentActiveColumn = location[i].X;
                ancestorElements[i].Matrix.CurrentActiveRow = location[i].Y;

                if (ancestorElements[i].Locations == null)
                {
                    ancestorElements[i].Locations = new List<MatrixLocation>(new[] { location[i] });
                }
                else if (!ancestorElements[i].Locations.Any(l => l.X == location[i].X && l.Y == location[i].Y))
                {
                    ancestorElements[i].Locations.Add(location[i]);
                }
            }

            for (int i = 0; i < ancestorElements.Count; i++)
            {
                ancestorElements[i].Matrix.CurrentActiveColumn = 0;
                ancestorElements[i].Matrix.CurrentActiveRow = 0;
            }
        }

        /// <summary>
        /// Builds a cartesian product. Existing [[a],[b]] and new [c,d] give [a,c], [a,d], [b,c],
        /// [b,d]. Each result copies its prefix, so the lists share no instances. An empty
        /// newLocations yields an empty result.
        /// </summary>
        private List<List<MatrixLocation>> ExpandLocations(List<List<MatrixLocation>> existingLocations, List<MatrixLocation> newLocations)
        {
            List<List<MatrixLocation>> expandedLocations = new List<List<MatrixLocation>>();

            foreach (List<MatrixLocation> existingLocation in existingLocations)
            {
                foreach (MatrixLocation newLocation in newLocations)
                {
                    List<MatrixLocation> expandedLocation = new List<MatrixLocation>();
                    expandedLocation.AddRange(existingLocation);
                    expandedLocation.Add(newLocation);

                    expandedLocations.Add(expandedLocation);
                }
            }

            return expandedLocations;
        }

        /// <summary>
        /// Row and Column on the entry are 1-based and are compared with i + 1 and j + 1. Any value
        /// ≤ 0 (0 for all, -2 for alternating) admits every index. For a 3-column, 2-row matrix
        /// with Column 2 and Row 0, this gives (1,0) and (1,1).
        /// </summary>
        private List<MatrixLocation> AvailableLocationsForMatrix(MatrixElementEntry matrixElement)
        {
            List<MatrixLocation> availableLocations = new List<MatrixLocation>();

            for (int i = 0; i < matrixElement.Matrix.NrColumns; i++)
            {
                for (int j = 0; j < matrixElement.Matrix.NrRows; j++)
                {
                    if ((matrixElement.Column <= 0 || matrixElement.Column == (i + 1)) && (matrixElement.Row <= 0 || matrixElement.Row == (j + 1)))
                    {
                        availableLocations.Add(new MatrixLocation
                                               {
                                                   X = i,
                                                   Y = j
                                               });
                    }
                }
            }

            return availableLocations;
        }

        private bool AlreadySelectedInSibling(List<MatrixElementEntry> entries, List<MatrixLocation> matrixLocations)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Matrix.CurrentActiveColumn = matrixLocations[i].X;
                entries[i].Matrix.CurrentActiveRow = matrixLocations[i].Y;
            }

            // Siblings are the parent's submatrix elements that have the same name as the last
            // entry.
            IEnumerable<MatrixElementEntry> siblings = entries.Last().GetParent().GetSubmatrixElements().Where(e => e.Name == entries.Last().Name);

            if (siblings.Any(e => !e.RandomInParent))
            {
                throw new RunAutomationException("A Use Matrix entry with 'Random in parent' can not have siblings that are not 'Random in parent'.", AutomationApplicationErrors.NoValidMatrixRowOrColumn);
            }

            // List.Contains on the MatrixLocation struct compares X and Y by value. A combination
            // is therefore unavailable when any sibling already recorded the same cell for the
            // last level.
            return siblings.Any(e => e.Locations != null && e.Locations.Contains(matrixLocations.Last()));
        }
    }
}
