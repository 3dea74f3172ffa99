using System;
using System.IO;
using WELRORA.WaferMapFormats;
using Xunit;
using Point = System.Windows.Point;

namespace CondorSigma.Tests.Devices
{
    /// <summary>
    /// The text wafer map format that stands in for the wafer map plug-ins of WindowWaferMap; its
    /// WPF-free part (Mono cannot load the exported class, which names WPF types).
    /// </summary>
    public class WaferMapFormatTests
    {
        [Fact]
        public void WaferMapFile_ReadMarkTestedWrite_ReadsBackWithTesterAndTestedDie()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                var path = Path.Combine(dir, "lot1.wmt");
                File.WriteAllLines(path, new[] { "Columns=4", "Rows=3", "PitchX=0.004", "PitchY=0.003", ".11.", "1X11", ".12." });
                var map = new TextWaferMap();
                Assert.True(map.CanRead(path));
                Assert.False(map.CanRead(Path.ChangeExtension(path, ".txt")));
                map.Read(path);
                var die = map.GetDies().Find(d => d.Index == new System.Drawing.Point(1, 1));
                Assert.Equal('X', die.Bin);
                map.MarkAsTested(die.Defects[0]);

                var written = Path.Combine(dir, "lot1_welrora.wmt");
                map.WriteToFile(written, "SIM-0001");
                Assert.Contains("Tester=SIM-0001", File.ReadAllLines(written));
                var back = new TextWaferMap();
                back.Read(written);

                Assert.Equal(4, back.NCols);
                Assert.Equal(3, back.NRows);
                Assert.Equal(new Point(0.004, 0.003), back.DiePitch);
                Assert.Equal(new[] { ".11.", "1X11", ".12." }, back.Bins);
                Assert.Equal(8, back.GetDies().Count);
                Assert.True(back.Tested[1, 1]);
                Assert.False(back.Tested[2, 1]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WaferMapReferenceDies_GiveRotationAndStagePositionOfDie()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmt");
            File.WriteAllLines(path, new[] { "Columns=5", "Rows=4", "PitchX=0.004", "PitchY=0.003", "11111", "11111", "11111", "11111" });
            var map = new TextWaferMap();
            map.Read(path);
            File.Delete(path);

            // The wafer lies turned by 30° on the stage: die (4, 3) is 12 mm, 6 mm on the map from
            // reference die (1, 1), taught at 100 mm, 50 mm.
            double turn = Math.PI / 6;
            var reference1 = new Point(0.100, 0.050);
            var reference2 = new Point(0.100 + 0.012 * Math.Cos(turn) - 0.006 * Math.Sin(turn), 0.050 + 0.012 * Math.Sin(turn) + 0.006 * Math.Cos(turn));
            var rotation = map.GetRotationMatrix(new System.Drawing.Point(1, 1), reference1, new System.Drawing.Point(4, 3), reference2, out double angle, false, false);
            Assert.Equal(turn, angle, 9);

            var atReference2 = map.GetAbsolutePositionOfDie(new System.Drawing.Point(4, 3), new System.Drawing.Point(1, 1), reference1, rotation, false, false, out _);
            Assert.Equal(reference2.X, atReference2.X, 9);
            Assert.Equal(reference2.Y, atReference2.Y, 9);

            // Die (1, 3) is 6 mm along the map's Y from reference die 1: turned by 30° that is
            // -3 mm, 5.196 mm on the stage; unturned it is plain 0, 6 mm.
            var die = map.GetAbsolutePositionOfDie(new System.Drawing.Point(1, 3), new System.Drawing.Point(1, 1), reference1, rotation, false, false, out Point unturned);
            Assert.Equal(0.097, die.X, 9);
            Assert.Equal(0.050 + 0.006 * Math.Cos(turn), die.Y, 9);
            Assert.Equal(new Point(0.100, 0.056), unturned);

            // With X reversed the stage runs against the map's columns: 3 columns on is 12 mm back
            // in X, an unturned wafer, and one column on is 4 mm back.
            var reversedRotation = map.GetRotationMatrix(new System.Drawing.Point(1, 1), reference1, new System.Drawing.Point(4, 3), new Point(0.088, 0.056), out double angleReversed, true, false);
            Assert.Equal(0, angleReversed, 9);
            var reversed = map.GetAbsolutePositionOfDie(new System.Drawing.Point(2, 1), new System.Drawing.Point(1, 1), reference1, reversedRotation, true, false, out _);
            Assert.Equal(0.096, reversed.X, 9);
            Assert.Equal(0.050, reversed.Y, 9);
        }
    }
}
