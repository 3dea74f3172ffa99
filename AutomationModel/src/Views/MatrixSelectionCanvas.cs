/*
 * A WPF canvas that draws a matrix as a grid of clickable cells, or as nested child canvases when
 * the matrix has submatrices, and lets the user pick cells. Initialise builds the children, works
 * out which cells are selectable, colours them and then initialises each child canvas, which
 * relies on the parent's state already being set. Each canvas keeps its own selectable and
 * selected cell lists, and a cell is named by a string built from every ancestor's name and cell,
 * as in "name|x|y|". Row and column selectors, mouse handlers and SizeChanged layout act on these
 * lists, and StoreLocationsInSubmatrices writes the choices back into the matrix entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AutomationModel.Entries;
using AutomationModel.ViewModels;
using WELRORA.UtilsManaged;

namespace AutomationModel.Views
{
    public class MatrixSelectionCanvas : Canvas
    {
        #region Private Fields

        /// <summary>
        /// Entry whose submatrices and matrix elements drive the layout and selectable cells; null
        /// for the plain slot constructor, in which case only leaf cells are drawn.
        /// </summary>
        private readonly AutomationContainerWithNameAndDescription _containerEntry;
        /// <summary>
        /// Cells the user may toggle; a cell not in this list is drawn gray and ignores clicks.
        /// </summary>
        private List<MatrixLocation> _selectableLocations = new List<MatrixLocation>();
        /// <summary>
        /// Cells currently chosen. On a canvas that holds child canvases, these are the parent
        /// cells whose submatrix has a selection, filled in by StoreLocationsInSubmatrices.
        /// </summary>
        private List<MatrixLocation> _selectedLocations = new List<MatrixLocation>();
        private readonly int _rows;
        private readonly int _columns;
        private readonly string _name;
        private readonly string _description;
        private readonly ENMatrixType _matrixType;
        /// <summary>
        /// The single cell drawn blue, set only when the selectedCell string given to Initialise
        /// matches a cell's full location string exactly.
        /// </summary>
        private MatrixLocation? _selectedLocation;
        private string _currentHoverLocation;

        #endregion Private Fields

        #region Public Events

        public event EventHandler LocationSelected;

        #endregion Public Events

        #region Private Properties

        /// <summary>
        /// Non-null only when this canvas sits inside another one, as the child canvases built by
        /// GetMatrixSelectionCanvas do; null marks the root.
        /// </summary>
        private MatrixSelectionCanvas _parentSelectionCanvas =>
            Parent as MatrixSelectionCanvas;

        public string CurrentHoverLocation
        {
            get
            {
                return _currentHoverLocation;
            }
            // Pushes the hover text up the chain, so the root canvas always holds the text of the
            // cell most recently entered anywhere in the tree.
            private set
            {
                _currentHoverLocation = value;
                if (_parentSelectionCanvas != null)
                    _parentSelectionCanvas.CurrentHoverLocation = value;
            }
        }

        #endregion Private Properties


        #region Public Constructors

        public MatrixSelectionCanvas(MatrixEntry matrixEntry)
        {
            _containerEntry = matrixEntry;
            _name = matrixEntry.Name;
            // A blank description falls back to the name, so LocationInParent always has a label.
            _description = String.IsNullOrWhiteSpace(matrixEntry.Description) ? matrixEntry.Name : matrixEntry.Description;
            _rows = matrixEntry.NrRows;
            _columns = matrixEntry.NrColumns;
        }

        /// <summary>
        /// Single-column lead frame with one row per slot and no container entry, so Initialise
        /// draws plain cells and, with no selectable strings, makes every slot selectable.
        /// </summary>
        public MatrixSelectionCanvas(int slots, string name)
        {
            _rows = slots;
            _columns = 1;
            _name = name;
            _description = name;
            _matrixType = ENMatrixType.LeadFrame;
        }

        public MatrixSelectionCanvas(AutomationContainerWithNameAndDescription leadframeEntry, int slots, string name)
        {
            _containerEntry = leadframeEntry;
            _rows = slots;
            _columns = 1;
            _name = name;
            _matrixType = ENMatrixType.LeadFrame;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Call after Tag has been set on a child canvas: the location string, the selectable check
        /// and the layout all read Tag as this canvas's cell in its parent.
        /// </summary>
        public void Initialise(IEnumerable<string> selectableCells, string selectedCell)
        {
            Background = Brushes.Black;
            AddBorder();

            // With no container there are no submatrices. Without selectable strings, only
            // submatrices that have at least one element selected during run are shown; with
            // strings, all direct submatrices are shown and the strings filter cells later.
            var singleMatrices = _containerEntry != null ?
                (selectableCells == null ?
                _containerEntry.GetDirectSubmatrices().Where(m => m.GetSubmatrixElements()
                .Any(e => e.SelectDuringRun) || m.GetMatrixElements()
                .Any(e => e.SelectDuringRun)).ToList() : _containerEntry.GetDirectSubmatrices()) : new List<MatrixEntry>();
            // One child canvas per submatrix per cell. With two submatrices on a 3x2 matrix, that
            // gives 12 child canvases, and the two sharing a cell are placed side by side in
            // SizeChanged.
            if (singleMatrices.Count > 0)
            {
                foreach (var singleMatrix in singleMatrices)
                {
                    for (var i = 0; i < _columns; i++)
                    {
                        for (var j = 0; j < _rows; j++)
                        {
                            Children.Add(GetMatrixSelectionCanvas(singleMatrix, i, j));
                        }
                    }
                }
            }
            else
                AddCells();

            SizeChanged += MatrixSelectionCanvas_SizeChanged;
            // The order matters: this canvas's selectable cells must exist before the children
            // initialise, because a child checks its own Tag against its parent's list and builds
            // its location strings through the parent.
            UpdateSelectableCells(selectableCells, selectedCell);
            UpdateCellColors();
            OnLocationSelected();

            foreach (var child in this.Children.OfType<MatrixSelectionCanvas>())
            {
                child.Initialise(selectableCells, selectedCell);

            }
        }

        /// <summary>
        /// Collects the full location strings of every selectable leaf cell in the tree, children
        /// first, then the rectangles of this canvas that are in the selectable list.
        /// </summary>
        public ICollection<string> GetAllSelectableLocations()
        {
            var selectableLocations = new List<string>();
            foreach (var child in Children.OfType<MatrixSelectionCanvas>())
            {
                selectableLocations.AddRange(child.GetAllSelectableLocations());
            }
            foreach (var selectableCell in Children.OfType<Rectangle>().Where(r => _selectableLocations.Any(l=>r.Tag is MatrixLocation &&  l.X == ((MatrixLocation)r.Tag).X && l.Y== ((MatrixLocation)r.Tag).Y && r.Tag is MatrixLocation)))
            {
                selectableLocations.Add(GetCellAndMatrixPostfix((MatrixLocation)selectableCell.Tag));
            }

            return selectableLocations;
        }

        /// <summary>
        /// Rebuilds each non-leaf canvas's selection bottom-up: the list is cleared before the
        /// recursion, so every child that ends with a selection re-adds its own cell to the parent,
        /// without duplicates.
        /// </summary>
        public void StoreLocationsInSubmatrices()
        {
            if (Children.OfType<MatrixSelectionCanvas>().Any())
                _selectedLocations.Clear();
            foreach (var child in Children.OfType<MatrixSelectionCanvas>())
            {
                child.StoreLocationsInSubmatrices();
            }
            if (_parentSelectionCanvas != null && _selectedLocations.Count > 0 && !_parentSelectionCanvas._selectedLocations.Contains((MatrixLocation)this.Tag))
                _parentSelectionCanvas._selectedLocations.Add((MatrixLocation)this.Tag);
            // Records this canvas's cell as the active cell on the ancestor entries before the
            // element locations are written below.
            SetMatrixPosition();
            var matrixEntry = _containerEntry as MatrixEntry;
            if (matrixEntry != null)
            {
                // The first element that is selected during run, or whose submatrix has such an
                // element, receives this canvas's list itself; every other matching element gets a
                // new empty list.
                var containingMatrices = matrixEntry.GetMatrixElements().Where(e => e.SelectDuringRun || e.GetMatrix(e.Name).GetSubmatrixElements().Exists(f => f.SelectDuringRun)).ToList();
                if (containingMatrices.Count > 0)
                    containingMatrices.First().Locations = _selectedLocations;
                for (var i = 1; i < containingMatrices.Count; i++)
                {
                    containingMatrices[i].Locations = new List<MatrixLocation>();
                }
            }
        }

        /// <summary>
        /// Children come first, then this canvas's own choices. Those are included only when the
        /// canvas has cell rectangles, so a canvas made only of child canvases adds nothing of its
        /// own.
        /// </summary>
        public List<string> GetSelectedLocationStrings()
        {
            var selectedLocations = new List<string>();
            foreach (var child in Children.OfType<MatrixSelectionCanvas>())
            {
                selectedLocations.AddRange(child.GetSelectedLocationStrings());
            }
            if (Children.OfType<Rectangle>().Any(r => r.Tag is MatrixLocation))
                foreach (var selectedLocation in _selectedLocations)
                {
                    selectedLocations.Add(GetCellAndMatrixPostfix(selectedLocation));
                }

            return selectedLocations;
        }

        /// <summary>
        /// Matching is by prefix, so a child's full string also selects its cell in every ancestor.
        /// For example, "M|0|1|S|2|0|" selects (0,1) here and (2,0) in the child named S at that
        /// cell.
        /// </summary>
        public void SetSelectedLocationStrings(IEnumerable<string> locations)
        {
            _selectedLocations.Clear();
            // A disabled container keeps an empty selection, and its child canvases are not
            // updated.
            if (_containerEntry != null && IsDisabled(_containerEntry)) return;

            foreach (var location in locations)
            {
                for (var i = 0; i < _columns; i++)
                {
                    for (var j = 0; j < _rows; j++)
                    {
                        var matrixLocation = new MatrixLocation(i, j);
                        if (location.StartsWith(GetCellAndMatrixPostfix(matrixLocation)) && !_selectedLocations.Contains(matrixLocation))
                        {
                            _selectedLocations.Add(matrixLocation);
                        }
                    }
                }
            }
            foreach (var child in Children.OfType<MatrixSelectionCanvas>())
            {
                child.SetSelectedLocationStrings(locations);
            }
            OnLocationSelected();
            UpdateCellColors();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Walks up the tree: each parent whose entry supports cell selection is told which cell
        /// this canvas occupies. The walk stops at the first parent without such an entry.
        /// </summary>
        private void SetMatrixPosition()
        {
            if (_parentSelectionCanvas != null)
            {
                var autoEntryWithCell = _parentSelectionCanvas._containerEntry as IAutomationEntryWithCellSelection;
                if (autoEntryWithCell != null)
                {
                    var matrixLocation = (MatrixLocation)this.Tag;
                    autoEntryWithCell.SetCurrentActiveCell(matrixLocation.X, matrixLocation.Y);
                    _parentSelectionCanvas.SetMatrixPosition();
                }
            }
        }

        /// <summary>
        /// The border is the only rectangle with no Tag; SizeChanged tells it apart from cells by
        /// that.
        /// </summary>
        private void AddBorder()
        {
            var border = new Rectangle
            {
                Fill = Brushes.Black,
                Stroke = Brushes.White,
                StrokeDashArray = new DoubleCollection(new[] { 2d, 1d })
            };
            Children.Add(border);
        }

        /// <summary>
        /// Cell rectangles are tagged (column, row). Row selectors use X = -1 and column selectors
        /// use Y = -1, and the layout and click handlers rely on that marking.
        /// </summary>
        private void AddCells()
        {
            for (var i = 0; i < _columns; i++)
            {
                for (var j = 0; j < _rows; j++)
                {
                    Children.Add(GetRectangle(i, j));
                }
            }
            if (ShowRowSelector())
            {
                for (var i = 0; i < _rows; i++)
                {
                    Children.Add(GetSelector(-1, i));
                }
            }
            if (ShowColumnSelector())
            {
                for (var i = 0; i < _columns; i++)
                {
                    Children.Add(GetSelector(i, -1));
                }
            }
        }

        /// <summary>
        /// With strings, a cell is selectable when any string starts with its full location string.
        /// Without strings, a matrix entry decides through its elements; otherwise every cell is
        /// selectable.
        /// </summary>
        private void UpdateSelectableCells(IEnumerable<string> selectableCells, string selectedCell)
        {
            if (selectableCells != null)
            {
                for (var i = 0; i < _columns; i++)
                {
                    for (var j = 0; j < _rows; j++)
                    {
                        var matrixLocation = new MatrixLocation(i, j);
                        foreach (var selectableCell in selectableCells)
                        {
                            // Prefix matching lets a string for a deeper cell make its enclosing
                            // cell selectable at each level.
                            if (selectableCell != null && selectableCell.StartsWith(GetCellAndMatrixPostfix(matrixLocation)))
                            {
                                _selectableLocations.Add(matrixLocation);
                            }
                            if (selectedCell != null && selectedCell == GetCellAndMatrixPostfix(matrixLocation))
                                _selectedLocation = matrixLocation;
                        }
                    }
                }
                return;
            }

            var parent = _containerEntry as MatrixEntry;
            if (parent != null)
            {
                UpdateSelectableCellsBasedOnMatrixElements(parent);
            }
            else
            {
                for (var i = 0; i < _columns; i++)
                {
                    for (var j = 0; j < _rows; j++)
                    {
                        _selectableLocations.Add(new MatrixLocation(i, j));
                    }
                }
            }
        }

        /// <summary>
        /// Walks the container tree depth first and returns each disabled matrix element once.
        /// </summary>
        private IEnumerable<MatrixElementEntry> GetDisabledMatrixElements(IAmContainerReference container)
        {
            var automationEntries = container.AutomationEntries;
            var disabledMatrixElements = automationEntries.Where(e => e is MatrixElementEntry && e.IsDisabled ).Cast<MatrixElementEntry>().ToList();
            foreach (var entry in automationEntries)
            {
                var automationContainer = entry as IAmContainerReference;
                if (automationContainer != null)
                {
                    disabledMatrixElements.AddRange(GetDisabledMatrixElements(automationContainer));
                }
            }
            return disabledMatrixElements.Distinct();
        }

        /// <summary>
        /// A container counts as disabled if it is flagged itself or a disabled matrix element of
        /// the same name exists anywhere in its automation. With no automation, the result is
        /// false.
        /// </summary>
        private bool IsDisabled(AutomationContainerWithNameAndDescription container)
        {
            var automation = container.GetAutomation();
            if (automation == null)
                return false;
            var indirectDisable = GetDisabledMatrixElements(automation).ToList().Exists(m => m.Name.Equals(container.Name));
            return container.IsDisabled || indirectDisable;
        }

        private void UpdateSelectableCellsBasedOnMatrixElements(MatrixEntry matrixEntry)
        {
            // A child canvas whose cell is not selectable in its parent gets no selectable cells
            // at all.
            if (_parentSelectionCanvas != null && !_parentSelectionCanvas._selectableLocations.Contains((MatrixLocation)this.Tag))
                return;
            if (IsDisabled(matrixEntry))
                return;
            // Each element either selected during run, or whose submatrix has such an element,
            // adds its own cells, so several elements can widen the selectable set.
            foreach (var directSelectableSubMatrix in matrixEntry.GetMatrixElements().Where(e => e.SelectDuringRun || e.GetMatrix(e.Name).GetSubmatrixElements().Exists(f => f.SelectDuringRun)))
            {
                // Created again for each element, holding the 1-based row and column numbers that
                // Random values are drawn from.
                var matrixStorage = new MatrixStorage()
                {
                    MatrixName = _name,
                    RandomizedCols = new List<int>(Enumerable.Range(1, _columns)),
                    RandomizedRows = new List<int>(Enumerable.Range(1, _rows))
                };
                var newRow = directSelectableSubMatrix.Row;
                var newCol = directSelectableSubMatrix.Column;
                // Random is replaced by a number taken from the storage. With an empty range it
                // falls back to 1, the first row or column.
                if (newRow == MatrixSelectionMode.Random)
                    newRow = matrixStorage.RandomizedRows.Count == 0 ? 1 : matrixStorage.ShuffleRowStorage();
                if (newCol == MatrixSelectionMode.Random)
                    newCol = matrixStorage.RandomizedCols.Count == 0 ? 1: matrixStorage.ShuffleColStorage();
                SetMatrixPosition();
                // Explicit locations take priority. A negative X means the whole row Y and a
                // negative Y means the whole column X. If RandomInParent is set without locations,
                // nothing is added.
                if (newRow == MatrixSelectionMode.RandomInParent || newCol == MatrixSelectionMode.RandomInParent || directSelectableSubMatrix.Locations != null)
                {
                    if (directSelectableSubMatrix.Locations != null)
                    {
                        foreach (var location in directSelectableSubMatrix.Locations)
                        {
                            if (location.X >= 0 && location.Y >= 0)
                            {
                                _selectableLocations.Add(location);
                            }
                            else if (location.X < 0)
                            {
                                for (var i = 0; i < _columns; i++)
                                {
                                    _selectableLocations.Add(new MatrixLocation(i, location.Y));
                                }
                            }
                            else
                            {
                                for (var i = 0; i < _rows; i++)
                                {
                                    _selectableLocations.Add(new MatrixLocation(location.X, i));
                                }
                            }
                        }
                    }
                }
                else if (newRow <= 0 && newCol <= 0)
                {
                    // Takes every child element tagged with a location, which covers cell
                    // rectangles and child canvases.
                    _selectableLocations.AddRange(Children.OfType<FrameworkElement>().Where(r => r.Tag is MatrixLocation).Select(r => (MatrixLocation)r.Tag));
                }
                else if (newCol > 0 && newRow <= 0)
                {
                    _selectableLocations.AddRange(GetColumnLocations(newCol - 1));
                }
                else if (newRow > 0 && newCol <= 0)
                {
                    _selectableLocations.AddRange(GetRowLocations(newRow - 1));
                }
                else if(newRow>0 && newCol > 0)
                {
                    _selectableLocations.Add(new MatrixLocation(newCol - 1, newRow - 1));
                }
            }
        }

        /// <summary>
        /// Builds the string recursively from the root down. Root "Tray", child "Chip" at (1,0) and
        /// cell (2,3) give "Tray|1|0|Chip|2|3|". The trailing bar keeps "M|1|1|" from being a
        /// prefix of "M|1|10|".
        /// </summary>
        private string GetCellAndMatrixPostfix(MatrixLocation matrixLocation)
        {
            var parentPostfix = _parentSelectionCanvas?.GetCellAndMatrixPostfix((MatrixLocation)this.Tag) ?? "";
            return $"{parentPostfix}{_name}|{matrixLocation.X}|{matrixLocation.Y}|";
        }

        /// <summary>
        /// The checks run in priority order: the single selected cell is blue, chosen cells green,
        /// selectable cells red-outlined on dark gray, and all others gray.
        /// </summary>
        private void UpdateCellColor(MatrixLocation location, Rectangle rect)
        {
            if (_selectedLocation != null && _selectedLocation.Equals(location))
            {
                rect.Stroke = rect.Fill = Brushes.Blue;
            }
            else if (_selectedLocations.Contains(location))
            {
                rect.Stroke = rect.Fill = Brushes.Green;
            }
            else if (_selectableLocations.Contains(location))
            {
                rect.Stroke = Brushes.Red;
                rect.Fill = new SolidColorBrush(Color.FromRgb(40, 40, 40));
            }
            else
            {
                rect.Stroke = rect.Fill = Brushes.Gray;
            }
        }

        private void UpdateCellColors()
        {
            foreach (var rect in Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation))
            {
                var location = (MatrixLocation)rect.Tag;

                UpdateCellColor(location, rect);
            }
        }

        /// <summary>
        /// Each cell gets a 2-pixel gap plus an 8-pixel outer inset. For example, width 108 with 5
        /// columns gives inset 18, cell width 18, and column 2 at left margin floor(2*20+5) = 45.
        /// </summary>
        private void MatrixSelectionCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var inset = _columns * 2 + 8d;
            var verticalInset = _rows * 2 + 8d;
            var cellWidth = Math.Max(0, (ActualWidth - inset) / _columns);
            var cellHeight = Math.Max(0, (ActualHeight - verticalInset) / _rows);
            // Only the untagged border matches here; it is inset 2 pixels on each side.
            foreach (var border in Children.OfType<Rectangle>().Where(r => r.Tag == null))
            {
                border.Margin = new Thickness(2, 2, 0, 0);
                border.Width = Math.Max(0, ActualWidth - 4d);
                border.Height = Math.Max(0, ActualHeight - 4d);
            }
            foreach (var rect in Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation))
            {
                var location = (MatrixLocation)rect.Tag;

                rect.Margin = new Thickness(WpfControlExtensions.ValidateThicknessComponent(Math.Floor(location.X * (cellWidth + 2d) + 5d)),
                    WpfControlExtensions.ValidateThicknessComponent(Math.Floor(location.Y * (cellHeight + 2d) + 5d)), 0, 0);
                rect.Width = Math.Floor(cellWidth);
                rect.Height = Math.Floor(cellHeight);
            }
            // Row selectors sit at the left edge, half a cell into their row; column selectors sit
            // at the top, half a cell into their column.
            foreach (var selector in Children.OfType<Polygon>())
            {
                var location = (MatrixLocation)selector.Tag;
                if (location.X == -1)
                {
                    selector.Margin = new Thickness(0, WpfControlExtensions.ValidateThicknessComponent(location.Y * (cellHeight + 2d) + (cellHeight / 2d)), 0, 0);
                }
                else if (location.Y == -1)
                {
                    selector.Margin = new Thickness(WpfControlExtensions.ValidateThicknessComponent(location.X * (cellWidth + 2d) + (cellWidth / 2d)), 0, 0, 0);
                }
            }

            // Counts the child canvases at cell (0,0), which is the number of submatrices sharing
            // each cell; each cell's width is split among them.
            var colsInMatrix = Children.OfType<MatrixSelectionCanvas>().Select(c => (MatrixLocation)c.Tag).Count(l => l.X == 0 && l.Y == 0);
            var horizontalInset = _columns * colsInMatrix * 4 + 4d;
            var matrixVerticalInset = _rows * 4 + 4d;
            // With 3 columns, 2 submatrices and width 200, the inset is 28 and each child is 28.67
            // wide. The second child in column 1 lands at floor((1*2+1)*32.67+4) = 102.
            var matrixCellWidth = Math.Max(0, (ActualWidth - horizontalInset) / _columns / colsInMatrix);
            var matrixCellHeight = Math.Max(0, (ActualHeight - matrixVerticalInset) / _rows);
            for (var x = 0; x < _columns; x++)
            {
                for (var y = 0; y < _rows; y++)
                {
                    var children = Children.OfType<MatrixSelectionCanvas>().Where(c => ((MatrixLocation)c.Tag).X == x && ((MatrixLocation)c.Tag).Y == y).ToList();
                    for (var index = 0; index < children.Count; index++)
                    {
                        var child = children[index];
                        var location = (MatrixLocation)child.Tag;
                        child.Margin = new Thickness(
                            WpfControlExtensions.ValidateThicknessComponent(Math.Floor((location.X * colsInMatrix + index) * (matrixCellWidth + 4d) + 4)),
                            WpfControlExtensions.ValidateThicknessComponent(Math.Floor(location.Y * (matrixCellHeight + 4d) + 4)), 0, 0);
                        child.Width = Math.Floor(matrixCellWidth);
                        child.Height = Math.Floor(matrixCellHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a red triangle: a row selector (x = -1) points right, 5 wide and 10 tall, and a
        /// column selector points down, 10 wide and 5 tall.
        /// </summary>
        private Polygon GetSelector(int x, int y)
        {
            var selector = new Polygon {Fill = Brushes.Red, Tag = new MatrixLocation(x, y) };
            if (x == -1)
            {
                selector.Points = new PointCollection
                {
                    new Point(0, 0),
                    new Point(5, 5),
                    new Point(0, 10)
                };
            }
            else
            {
                selector.Points = new PointCollection
                {
                    new Point(0, 0),
                    new Point(5, 5),
                    new Point(10, 0)
                };
            }
            selector.MouseUp += Selector_MouseUp;

            return selector;
        }

        /// <summary>
        /// Runs only at the root, so the row or column can span every canvas in the tree. It
        /// matches cells whose chained row or column description equals the identifier and that are
        /// selectable in their own canvas.
        /// </summary>
        private void SelectLocations(string locationIdentifier)
        {
            if (_parentSelectionCanvas != null)
            {
                _parentSelectionCanvas.SelectLocations(locationIdentifier);
                return;
            }
            var selectableCells = GetAllCells().Where(c => RowInParent(c) == locationIdentifier || ColumnInParent(c) == locationIdentifier)
                .Where(c => ((MatrixSelectionCanvas)c.Parent)._selectableLocations.Contains((MatrixLocation)c.Tag)).ToList();

            // Toggles as a group: if every matched cell is already chosen, all are cleared;
            // otherwise all are chosen. Removing first keeps a cell from being added twice.
            var allSelected = selectableCells.All(c => ((MatrixSelectionCanvas)c.Parent)._selectedLocations.Contains((MatrixLocation)c.Tag));
            foreach (var selectableCell in selectableCells)
            {
                var parent = (MatrixSelectionCanvas)selectableCell.Parent;
                parent._selectedLocations.Remove((MatrixLocation)selectableCell.Tag);

            }
            if (!allSelected)
            {
                foreach (var selectableCell in selectableCells)
                {
                    var parent = (MatrixSelectionCanvas)selectableCell.Parent;
                    parent._selectedLocations.Add((MatrixLocation)selectableCell.Tag);
                }
            }
            foreach (var selectableCell in selectableCells)
            {
                var parent = (MatrixSelectionCanvas)selectableCell.Parent;
                parent.UpdateCellColors();
            }
        }

        /// <summary>
        /// Same toggle for one canvas: if any given selectable cell is unchosen, the unchosen ones
        /// are added; otherwise all of them are removed. Cells that are not selectable are dropped
        /// first.
        /// </summary>
        private void SelectLocations(IEnumerable<MatrixLocation> locations)
        {
            locations = locations.Where(l => _selectableLocations.Contains(l)).ToList();
            if (locations.Any(c => !_selectedLocations.Contains(c)))
            {
                _selectedLocations.AddRange(locations.Where(c => !_selectedLocations.Contains(c)));
            }
            else
            {
                _selectedLocations.RemoveAll(l => locations.Contains(l));
            }

            OnLocationSelected();
            UpdateCellColors();
        }

        /// <summary>
        /// Collects every tagged cell rectangle in this canvas and all nested canvases, depth
        /// first.
        /// </summary>
        private List<Rectangle> GetAllCells()
        {
            var selectableLocations = new List<Rectangle>();
            selectableLocations.AddRange(Children.OfType<Rectangle>().Where(r => r.Tag is MatrixLocation));
            foreach (var child in Children.OfType<MatrixSelectionCanvas>())
            {
                selectableLocations.AddRange(child.GetAllCells());
            }
            return selectableLocations;
        }

        /// <summary>
        /// The selector's own chained description is used as the identifier, so it matches cells
        /// that have the same row or column at every level.
        /// </summary>
        private void Selector_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var selector = sender as Polygon;
            if (selector != null)
            {
                if (((MatrixLocation)selector.Tag).X == -1)
                {
                    SelectLocations(RowInParent(selector));
                }
                else
                    SelectLocations(ColumnInParent(selector));
            }
        }

        /// <summary>
        /// Builds every cell of column x, with rows 0 to _rows-1, zero-based.
        /// </summary>
        private List<MatrixLocation> GetColumnLocations(int x)
        {
            return Enumerable.Range(0, _rows).Select(y => new MatrixLocation(x, y)).ToList();
        }

        private List<MatrixLocation> GetRowLocations(int y)
        {
            return Enumerable.Range(0, _columns).Select(x => new MatrixLocation(x, y)).ToList();
        }

        /// <summary>
        /// The Tag is set here, before Initialise runs on the child, because the child reads it as
        /// its cell in this canvas.
        /// </summary>
        private MatrixSelectionCanvas GetMatrixSelectionCanvas(MatrixEntry entry, int x, int y)
        {
            return new MatrixSelectionCanvas(entry) { Tag = new MatrixLocation(x, y) };
        }

        private Rectangle GetRectangle(int x, int y)
        {
            var rect = new Rectangle {Tag = new MatrixLocation(x, y)};
            rect.MouseEnter += Rect_MouseEnter;
            rect.MouseLeave += Rect_MouseLeave;
            rect.MouseUp += Rect_MouseUp;

            return rect;
        }

        /// <summary>
        /// Only selectable cells react to a click; the click toggles that single cell.
        /// </summary>
        private void Rect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var rect = sender as Rectangle;
            if (rect != null)
            {
                if (rect.Tag is MatrixLocation location && _selectableLocations.Contains(location))
                {
                    SelectLocations(new List<MatrixLocation>{location});
                    OnLocationSelected();
                }
            }
        }

        /// <summary>
        /// Restores the normal colour after the green hover preview, but only for selectable cells
        /// that are not chosen.
        /// </summary>
        private void Rect_MouseLeave(object sender, MouseEventArgs e)
        {
            var rect = sender as Rectangle;
            if (rect != null)
            {
                if (rect.Tag is MatrixLocation location)
                    if (!_selectedLocations.Contains(location) && _selectableLocations.Contains(location))
                    {
                        UpdateCellColor(location, rect);
                    }
            }
        }

        /// <summary>
        /// Publishes the readable hover text up the tree and previews a selectable, unchosen cell
        /// in green.
        /// </summary>
        private void Rect_MouseEnter(object sender, MouseEventArgs e)
        {
            var rect = sender as Rectangle;
            if (rect != null)
            {
                if (rect.Tag is MatrixLocation location)
                {
                    CurrentHoverLocation = LocationInParent(location);
                    if (!_selectedLocations.Contains((MatrixLocation)rect.Tag) && _selectableLocations.Contains(location))
                    {
                        rect.Stroke = rect.Fill = Brushes.Green;
                    }
                }
            }
        }

        /// <summary>
        /// Nested canvases show row selectors only when every ancestor shows them and this canvas
        /// is in column 0 of its parent. Canvases in the same parent row share the same chained row
        /// description, so one selector at the left covers the whole row.
        /// </summary>
        private bool ShowRowSelector()
        {
            return (_matrixType == ENMatrixType.Submatrix || Children.OfType<MatrixSelectionCanvas>().Any()) && (_parentSelectionCanvas == null || (_parentSelectionCanvas.ShowRowSelector() && ((MatrixLocation)this.Tag).X == 0));
        }


        /// <summary>
        /// Mirrors ShowRowSelector for columns: only canvases in row 0 of each parent show them.
        /// </summary>
        private bool ShowColumnSelector()
        {
            return (_matrixType == ENMatrixType.Submatrix || Children.OfType<MatrixSelectionCanvas>().Any()) && (_parentSelectionCanvas == null || (_parentSelectionCanvas.ShowColumnSelector() && ((MatrixLocation)this.Tag).Y == 0));
        }

        /// <summary>
        /// Lead frame slots count down from the number of selectable cells: with 4 slots, Y = 0 is
        /// slot 4 and Y = 3 is slot 1. Other matrices show 1-based column and row, prefixed by each
        /// ancestor's description.
        /// </summary>
        private string LocationInParent(MatrixLocation location)
        {
            switch (_matrixType)
            {
                case ENMatrixType.LeadFrame:
                {
                    var slotNumber = _selectableLocations.Count - location.Y;
                    return $"Leadframe slot {slotNumber}.";
                }
                default:
                {
                    var description = $"{_description}: {location.X + 1}, {location.Y + 1}.";
                    var parent= this.Parent as MatrixSelectionCanvas;
                    if (parent != null)
                    {
                        if (this.Tag is MatrixLocation selfLocation)
                            return parent.LocationInParent(selfLocation) + " " + description;
                    }

                    return description;
                }
            }
        }

        /// <summary>
        /// Built from the element's canvas upward, giving for example "Tray: Y = 2. Chip: Y = 1."
        /// SelectLocations compares these strings, so canvas names must match for cells to be
        /// grouped together.
        /// </summary>
        private string RowInParent(FrameworkElement element)
        {
            var parent = element.Parent as MatrixSelectionCanvas;

            var rowDescription = $"{parent._name}: Y = {((MatrixLocation)element.Tag).Y + 1}.";
            var grandParent = parent.Parent as MatrixSelectionCanvas;
            if (grandParent != null)
            {
                return grandParent.RowInParent(parent) + " " + rowDescription;
            }
            return rowDescription;
        }

        /// <summary>
        /// Column counterpart of RowInParent, using 1-based X, for example "Tray: X = 1. Chip: X =
        /// 3."
        /// </summary>
        private string ColumnInParent(FrameworkElement element)
        {
            var parent = element.Parent as MatrixSelectionCanvas;

            var columnDescription = $"{parent._name}: X = {((MatrixLocation)element.Tag).X + 1}.";
            var grandParent = parent.Parent as MatrixSelectionCanvas;
            if (grandParent != null)
            {
                return grandParent.ColumnInParent(parent) + " " + columnDescription;
            }
            return columnDescription;
        }

        /// <summary>
        /// Raised after Initialise, after each selection change, and after selections are restored
        /// from strings.
        /// </summary>
        private void OnLocationSelected()
        {
            LocationSelected?.Invoke(this, EventArgs.Empty);
        }


        #endregion Private Methods
    }
}
