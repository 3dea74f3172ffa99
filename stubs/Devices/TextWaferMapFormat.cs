// Stand-in for the maker's wafer map format plug-ins (IWaferMapFormat, MEF-imported by the main window for WindowWaferMap): one plain text format (*.wmt).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferMapFormats
{
    /// <summary>
    /// A wafer map in plain text: header lines "Columns=", "Rows=", "PitchX=", "PitchY=" (meters),
    /// "Tester=" (who tested it) and "Tested=" (tested dies as "column,row;..."), then one line a
    /// row with a bin character a die ('.' is no die). Die index: X column, Y row, from 0 at the
    /// first line. No WPF types, so the maths and the file run without WPF.
    /// </summary>
    public class TextWaferMap
    {
        public const string Extension = ".wmt";

        public Point DiePitch { get; private set; }

        public int NCols { get; private set; }

        public int NRows { get; private set; }

        /// <summary>
        /// The bin characters, a string a row.
        /// </summary>
        public string[] Bins { get; private set; }

        public bool[,] Tested { get; private set; }

        public bool CanRead(string path)
        {
            return string.Equals(Path.GetExtension(path), Extension, StringComparison.OrdinalIgnoreCase);
        }

        public void Read(string path)
        {
            var header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var rows = new List<string>();
            foreach (var line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && rows.Count == 0)
                {
                    header[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
                else
                {
                    rows.Add(line.Trim());
                }
            }
            NCols = int.Parse(header["Columns"], CultureInfo.InvariantCulture);
            NRows = int.Parse(header["Rows"], CultureInfo.InvariantCulture);
            DiePitch = new Point(double.Parse(header["PitchX"], CultureInfo.InvariantCulture), double.Parse(header["PitchY"], CultureInfo.InvariantCulture));
            if (rows.Count != NRows || rows.Any(r => r.Length != NCols))
            {
                throw new InvalidDataException(string.Format("'{0}' does not hold {1} rows of {2} bin characters", path, NRows, NCols));
            }
            Bins = rows.ToArray();
            Tested = new bool[NCols, NRows];
            if (header.TryGetValue("Tested", out var tested))
            {
                foreach (var die in tested.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var xy = die.Split(',');
                    Tested[int.Parse(xy[0], CultureInfo.InvariantCulture), int.Parse(xy[1], CultureInfo.InvariantCulture)] = true;
                }
            }
        }

        public void WriteToFile(string path, string testerSerialNumber)
        {
            var tested = new List<string>();
            for (int y = 0; y < NRows; y++)
            {
                for (int x = 0; x < NCols; x++)
                {
                    if (Tested[x, y])
                    {
                        tested.Add(x + "," + y);
                    }
                }
            }
            var lines = new List<string>
            {
                "Columns=" + NCols,
                "Rows=" + NRows,
                "PitchX=" + DiePitch.X.ToString("R", CultureInfo.InvariantCulture),
                "PitchY=" + DiePitch.Y.ToString("R", CultureInfo.InvariantCulture),
                "Tester=" + testerSerialNumber,
                "Tested=" + string.Join(";", tested)
            };
            lines.AddRange(Bins);
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// The dies of the map with their test spot (the die's middle).
        /// </summary>
        public List<Die> GetDies()
        {
            var dies = new List<Die>();
            for (int y = 0; y < NRows; y++)
            {
                for (int x = 0; x < NCols; x++)
                {
                    if (Bins[y][x] != '.')
                    {
                        var index = new System.Drawing.Point(x, y);
                        dies.Add(new Die(index, Bins[y][x], new Defect(index, new Point(DiePitch.X / 2, DiePitch.Y / 2))));
                    }
                }
            }
            return dies;
        }

        public virtual void MarkAsTested(IDefect defect)
        {
            if (defect != null)
            {
                Tested[defect.Index.X, defect.Index.Y] = true;
            }
        }

        /// <summary>
        /// The angle between the dies' offset on the map and their taught stage positions' offset.
        /// </summary>
        public Matrix2D GetRotationMatrix(System.Drawing.Point indexReferencePoint1, Point referencePoint1,
                                          System.Drawing.Point indexReferencePoint2, Point referencePoint2,
                                          out double actualRotationAngle, bool reverseX, bool reverseY)
        {
            var onMap = OffsetOnMap(indexReferencePoint1, indexReferencePoint2, reverseX, reverseY);
            double angle = Math.Atan2(referencePoint2.Y - referencePoint1.Y, referencePoint2.X - referencePoint1.X) - Math.Atan2(onMap.Y, onMap.X);
            actualRotationAngle = Math.IEEERemainder(angle, 2 * Math.PI);
            return new Matrix2D(actualRotationAngle);
        }

        /// <summary>
        /// Reference die 1's position plus the die's offset on the map from it, turned by the rotation.
        /// </summary>
        public Point GetAbsolutePositionOfDie(System.Drawing.Point die, System.Drawing.Point indexReferencePoint1, Point referencePoint1,
                                              Matrix2D rotationMatrix, bool reverseX, bool reverseY,
                                              out Point absolutePosition1RefPoint)
        {
            var onMap = OffsetOnMap(indexReferencePoint1, die, reverseX, reverseY);
            absolutePosition1RefPoint = new Point(referencePoint1.X + onMap.X, referencePoint1.Y + onMap.Y);
            return rotationMatrix == null ? absolutePosition1RefPoint : rotationMatrix.ConvertRelativePointToAbsolutePoint(referencePoint1, onMap);
        }

        private Point OffsetOnMap(System.Drawing.Point from, System.Drawing.Point to, bool reverseX, bool reverseY)
        {
            return new Point((to.X - from.X) * DiePitch.X * (reverseX ? -1 : 1), (to.Y - from.Y) * DiePitch.Y * (reverseY ? -1 : 1));
        }
    }

    public class Die : IDie
    {
        public Die(System.Drawing.Point index, char bin, IDefect testSpot)
        {
            Index = index;
            Bin = bin;
            Defects = new List<IDefect> { testSpot };
        }

        public System.Drawing.Point Index { get; }

        public char Bin { get; }

        public IList<IDefect> Defects { get; }

        public override string ToString()
        {
            return string.Format("({0}, {1}) bin {2}", Index.X, Index.Y, Bin);
        }
    }

    public class Defect : IDefect
    {
        public Defect(System.Drawing.Point index, Point relativeLocation)
        {
            Index = index;
            RelativeLocation = relativeLocation;
        }

        public System.Drawing.Point Index { get; }

        public Point RelativeLocation { get; }
    }

    /// <summary>
    /// A bin character, how many dies have it and the colour they are drawn in (editable).
    /// </summary>
    public class BinCode
    {
        public char Code { get; set; }

        public int Count { get; set; }

        public string Colour { get; set; }
    }

    /// <summary>
    /// The text format as the plug-in WindowWaferMap composes: reads the map and shows it.
    /// </summary>
    [Export(typeof(IWaferMapFormat))]
    public class TextWaferMapFormat : TextWaferMap, IWaferMapFormat
    {
        private static readonly string[] Palette = { "LightGreen", "Red", "Orange", "Yellow", "LightBlue", "Violet", "Tan", "Pink" };
        private readonly Dictionary<System.Drawing.Point, Border> _dieControls = new Dictionary<System.Drawing.Point, Border>();
        private List<BinCode> _binCodes = new List<BinCode>();
        private readonly System.Drawing.Point?[] _referenceDies = new System.Drawing.Point?[2];

        public IWaferMapFormat ReadFromFile(string path)
        {
            var map = new TextWaferMapFormat();
            map.Read(path);
            map._binCodes = map.GetDies().GroupBy(d => d.Bin).OrderBy(g => g.Key)
                               .Select((g, i) => new BinCode { Code = g.Key, Count = g.Count(), Colour = Palette[i % Palette.Length] }).ToList();
            return map;
        }

        /// <summary>
        /// A grid of the dies: a click selects the die and moves to it, the context menu makes it a
        /// reference die or moves to its test spot. Tested dies are grey, reference dies framed red.
        /// </summary>
        public UIElement GetUserControlWafer(IDieClickHandler1 dieClickHandler, IAxisLinear axisX, IAxisLinear axisY,
                                             System.Drawing.Point? indexReferencePoint1 = null, System.Drawing.Point? indexReferencePoint2 = null)
        {
            var grid = new UniformGrid { Rows = NRows, Columns = NCols };
            _dieControls.Clear();
            _referenceDies[0] = indexReferencePoint1;
            _referenceDies[1] = indexReferencePoint2;
            var dies = GetDies().ToDictionary(d => d.Index);
            for (int y = 0; y < NRows; y++)
            {
                for (int x = 0; x < NCols; x++)
                {
                    var border = new Border { Width = 20, Height = 20, Margin = new Thickness(1) };
                    grid.Children.Add(border);
                    if (!dies.TryGetValue(new System.Drawing.Point(x, y), out var die))
                    {
                        continue;
                    }
                    border.ToolTip = die.ToString();
                    border.BorderBrush = Brushes.Red;
                    border.MouseLeftButtonUp += (s, e) => Handle(() => dieClickHandler.MoveToPosition(dieClickHandler.GetAbsolutePositionOfDieAndMarkDieAsSelected(die)));
                    border.ContextMenu = new ContextMenu();
                    for (int index = 1; index <= 2; index++)
                    {
                        int referenceIndex = index;
                        var item = new MenuItem { Header = "Reference die " + referenceIndex };
                        item.Click += (s, e) => Handle(() =>
                        {
                            dieClickHandler.MakeReferencePoint(referenceIndex, die);
                            _referenceDies[referenceIndex - 1] = die.Index;
                            ReloadBinCodeProperties();
                        });
                        border.ContextMenu.Items.Add(item);
                    }
                    var moveToTestSpot = new MenuItem { Header = "Move to test spot" };
                    moveToTestSpot.Click += (s, e) => Handle(() =>
                    {
                        dieClickHandler.GetAbsolutePositionOfDieAndMarkDieAsSelected(die);
                        dieClickHandler.MoveToPosition(dieClickHandler.GetPositionOfDefectWithinDie(die.Defects[0]));
                    });
                    border.ContextMenu.Items.Add(moveToTestSpot);
                    _dieControls[die.Index] = border;
                }
            }
            ReloadBinCodeProperties();
            return new Viewbox { Child = grid };
        }

        public UIElement GetUserControlBinCodeDisplay()
        {
            var table = new DataGrid { ItemsSource = _binCodes, AutoGenerateColumns = false, CanUserAddRows = false };
            table.Columns.Add(new DataGridTextColumn { Header = "Bin", Binding = new System.Windows.Data.Binding("Code"), IsReadOnly = true });
            table.Columns.Add(new DataGridTextColumn { Header = "Dies", Binding = new System.Windows.Data.Binding("Count"), IsReadOnly = true });
            table.Columns.Add(new DataGridTextColumn { Header = "Colour", Binding = new System.Windows.Data.Binding("Colour") });
            return table;
        }

        /// <summary>
        /// Paints the dies in their bin's colour (grey when tested) and frames the reference dies.
        /// </summary>
        public void ReloadBinCodeProperties()
        {
            foreach (var dieControl in _dieControls)
            {
                var index = dieControl.Key;
                var colour = Tested[index.X, index.Y] ? "Gray" : _binCodes.First(b => b.Code == Bins[index.Y][index.X]).Colour;
                dieControl.Value.Background = (Brush)new BrushConverter().ConvertFromInvariantString(colour);
                dieControl.Value.BorderThickness = new Thickness(_referenceDies.Contains(index) ? 3 : 0);
            }
        }

        public override void MarkAsTested(IDefect defect)
        {
            base.MarkAsTested(defect);
            if (defect != null && _dieControls.TryGetValue(defect.Index, out var border))
            {
                border.Dispatcher.BeginInvoke(new Action(() => border.Background = Brushes.Gray));
            }
        }

        private static void Handle(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
