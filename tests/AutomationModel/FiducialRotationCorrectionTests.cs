/*
 * Tests ReferenceVector, which pairs a programmed XY vector with the one measured on the sample.
 * Once Calculate has run, CalculateCorrectionAngle gives the turn between the two vectors.
 * CalculateOriginalToFiducialPosition applies that turn to a position, and
 * CalculateFiducialToOriginalPosition undoes it. Verify compares the lengths of the two vectors
 * against a percentage tolerance. Calculated builds each rotation test's vector. The last test
 * skips that helper and expects back conversion to throw.
 */
using System;
using AutomationModel;
using WELRORA.CondorSigma;
using Xunit;

namespace CondorSigma.Tests.AutomationModel
{
    /// <summary>
    /// Fiducial rotation correction: ReferenceVector turns programmed positions by the angle
    /// between the programmed vector and the one measured on the sample, and back.
    /// </summary>
    public class FiducialRotationCorrectionTests
    {
        /// <summary>
        /// Builds the vector and runs Calculate first, so no rotation test asks for an angle or a
        /// position before the vector is calculated.
        /// </summary>
        private static ReferenceVector Calculated(double px, double py, double mx, double my)
        {
            var vector = new ReferenceVector(new BaseXYVector { x = px, y = py }, new BaseXYVector { x = mx, y = my });
            vector.Calculate();
            return vector;
        }

        [Fact]
        public void FiducialRotationCorrection_ProgrammedXMeasuredY_RotatesPlus90AndBack()
        {
            var vector = Calculated(1, 0, 0, 1);

            // A programmed (1,0) measured as (0,1) is a quarter turn counterclockwise, which is
            // π/2 radians, checked to 12 decimals.
            Assert.Equal(Math.PI / 2, vector.CalculateCorrectionAngle(), 12);
            // x and y turn by +90° to (0,1) and z stays 7. The expected p is 100 − 90 = 10, so p
            // moves opposite to the XY turn.
            var onSample = vector.CalculateOriginalToFiducialPosition(new Position { x = 1, y = 0, z = 7, p = 100 });
            Assert.Equal(0, onSample.x, 9);
            Assert.Equal(1, onSample.y, 9);
            Assert.Equal(7, onSample.z, 9);
            Assert.Equal(10, onSample.p, 9);

            // Converting back must give (1,0) and p 100 again.
            var back = vector.CalculateFiducialToOriginalPosition(onSample);
            Assert.Equal(1, back.x, 9);
            Assert.Equal(0, back.y, 9);
            Assert.Equal(100, back.p, 9);
        }

        /// <summary>
        /// The same -30° turn, measured from vectors in every branch of the angle calculation
        /// (x &gt; 0, x &lt; 0, x = 0, and from x &lt; 0 over to x &gt; 0), must give the same correction.
        /// </summary>
        [Theory]
        [InlineData(3, 1)]
        [InlineData(-0.5, 2)]
        [InlineData(-2, -3)]
        [InlineData(0, -2)]
        public void FiducialRotationCorrection_AngleIsRightInEveryQuadrant(double px, double py)
        {
            // The measured vector is the programmed one turned by −30° with the 2D rotation
            // formula. For (3,1) that gives about (3.098, −0.634). For (−0.5,2) it gives about
            // (0.567, 1.982), which crosses from x < 0 to x > 0.
            double turn = -Math.PI / 6;
            double mx = px * Math.Cos(turn) - py * Math.Sin(turn);
            double my = px * Math.Sin(turn) + py * Math.Cos(turn);
            var vector = Calculated(px, py, mx, my);

            double angle = vector.CalculateCorrectionAngle();
            // sin((angle − turn)/2) is zero whenever the two angles differ by a whole multiple of
            // 2π, so −π/6 and 11π/6 both pass.
            Assert.Equal(0, Math.Sin((angle - turn) / 2), 9);

            // Turning the programmed point itself must land on the measured point.
            var moved = vector.CalculateOriginalToFiducialPosition(new Position { x = px, y = py });
            Assert.Equal(mx, moved.x, 9);
            Assert.Equal(my, moved.y, 9);
        }

        [Fact]
        public void FiducialRotationCorrection_PAxisWrapsPast360AndRoundTripsModulo360()
        {
            // The measured vector is (1,0) turned by −30°.
            var vector = Calculated(1, 0, Math.Cos(-Math.PI / 6), Math.Sin(-Math.PI / 6));

            var onSample = vector.CalculateOriginalToFiducialPosition(new Position { x = 5, y = -2, p = 350 });
            // The XY turn is −30°, so p gains 30: 350 + 30 = 380, expected wrapped to 20.
            Assert.Equal(20, onSample.p, 9);

            var back = vector.CalculateFiducialToOriginalPosition(onSample);
            Assert.Equal(5, back.x, 9);
            Assert.Equal(-2, back.y, 9);
            // Back conversion may give p as 350 or −10. Adding 360 and taking % 360 maps both to
            // 350.
            Assert.Equal(350, (back.p + 360) % 360, 9);
        }

        [Fact]
        public void FiducialVerify_RejectsLengthDifferenceAboveTolerance()
        {
            // The programmed (6,8) is 10 long and the measured (0,10.5) is 10.5 long, so the
            // measured vector is 5 % longer.
            var vector = new ReferenceVector(new BaseXYVector { x = 6, y = 8 }, new BaseXYVector { x = 0, y = 10.5 });

            // 5 % is over a tolerance of 4.9 and under 5.1, and the difference is returned as 5.
            // Verify needs no Calculate.
            Assert.False(vector.Verify(4.9, out double percent));
            Assert.Equal(5, percent, 9);
            Assert.True(vector.Verify(5.1, out _));
        }

        [Fact]
        public void FiducialRotationCorrection_BackConversionBeforeCalculate_Throws()
        {
            var vector = new ReferenceVector(new BaseXYVector { x = 1, y = 0 }, new BaseXYVector { x = 0, y = 1 });

            // Calculate was never called, so back conversion is expected to throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => vector.CalculateFiducialToOriginalPosition(new Position { x = 1 }));
        }
    }
}
