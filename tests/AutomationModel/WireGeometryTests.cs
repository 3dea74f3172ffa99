/*
 * Tests the two steps that place a test point beside a wire. CalculateActualPercentagePosition
 * finds the point at a percentage along the wire vector from its start.
 * CalculateDistanceFromWireVector shifts that point sideways and sets the hook angle p from the
 * clockwise and left flags. Missing input gives null.
 */
using AutomationModel;
using AutomationModel.Helpers;
using WELRORA.CondorSigma;
using Xunit;

namespace CondorSigma.Tests.AutomationModel
{
    /// <summary>
    /// Wire geometry as TestAtPositionEntry joins it: a point at a percentage along the wire,
    /// then shifted sideways from the wire, with the hook angle set by side and direction.
    /// </summary>
    public class WireGeometryTests
    {
        [Theory]
        [InlineData(true, true, 22, 90)]
        [InlineData(true, false, 18, 270)]
        [InlineData(false, true, 22, 270)]
        [InlineData(false, false, 18, 90)]
        public void WireGeometry_TestPointBesideWire(bool clockwise, bool left, double expectedY, double expectedP)
        {
            var start = new Position { x = 10, y = 20, z = 5 };
            // The wire vector is (4,0,2), so 50 % from (10,20,5) is (12,20,6).
            var wire = Position.Subtract(new Position { x = 14, y = 20, z = 7 }, start);

            var onWire = CalculationsForPosition.CalculateActualPercentagePosition(start, wire, 50);
            Assert.Equal(12, onWire.x, 9);
            Assert.Equal(20, onWire.y, 9);
            Assert.Equal(6, onWire.z, 9);

            // The wire runs along +x and the shift is 2 sideways, so y becomes 20 ± 2. The left
            // flag picks 22 or 18, and clockwise flips p between 90 and 270.
            var test = CalculationsForPosition.CalculateDistanceFromWireVector(true, 2, onWire, clockwise, left, wire);
            Assert.Equal(12, test.x, 9);
            Assert.Equal(expectedY, test.y, 9);
            Assert.Equal(6, test.z, 9);
            Assert.Equal(expectedP, test.p, 9);
        }

        [Fact]
        public void WireGeometry_LeftOfWireAlongYIsNegativeX()
        {
            var onWire = new Position { x = 1, y = 1 };

            // For a wire along +y, left is −x: 1 − 3 = −2. The shift is the full distance 3 even
            // though the wire is 4 long.
            var test = CalculationsForPosition.CalculateDistanceFromWireVector(true, 3, onWire, true, true, new BaseXYZVector { x = 0, y = 4 });

            Assert.Equal(-2, test.x, 9);
            Assert.Equal(1, test.y, 9);
            Assert.Equal(0, test.p, 9);
        }

        [Fact]
        public void WireGeometry_NoPositionWithoutWireDirectionOrDetectMode()
        {
            var onWire = new Position { x = 1, y = 1 };

            // A zero wire vector has no direction, and the first flag false also gives null. So
            // does a null start position in the percentage step.
            Assert.Null(CalculationsForPosition.CalculateDistanceFromWireVector(true, 2, onWire, true, true, new BaseXYZVector()));
            Assert.Null(CalculationsForPosition.CalculateDistanceFromWireVector(false, 2, onWire, true, true, new BaseXYZVector { x = 1 }));
            Assert.Null(CalculationsForPosition.CalculateActualPercentagePosition(null, new BaseXYZVector { x = 1 }, 50));
        }
    }
}
