/*
 * Compares a programmed XY vector with its measured counterpart and converts positions between the
 * two frames. Verify checks how much their lengths differ, and the angle between them feeds a 2×2
 * rotation matrix. Calculate must run before either position conversion, because calcmatrix starts
 * as all zeros. With an all-zero matrix, forward conversion returns x and y as 0, and the inverse
 * conversion throws because the determinant is zero.
 */
using System;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    public class ReferenceVector
    {
        #region Members

        private BaseXYVector ProgrammedVector { get; set; }
        private BaseXYVector ReferencedVector { get; set; }
        private double[,] calcmatrix = new double[2, 2];
        #endregion

        #region Constructor

        public ReferenceVector()
        {
            ProgrammedVector = new BaseXYVector();
            ReferencedVector = new BaseXYVector();
        }

        public ReferenceVector(BaseXYVector p_vector, BaseXYVector r_vector)
        {
            ProgrammedVector = p_vector;
            ReferencedVector = r_vector;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tolerance is a percentage of the programmed length. For example, lengths 10 and 10.2
        /// give |1.02 - 1| × 100 = 2. The check passes when the result is at most tolerance.
        /// </summary>
        public bool Verify(double tolerance, out double curtolerance)
        {
            double size_progVector = Math.Sqrt(ProgrammedVector.x * ProgrammedVector.x + ProgrammedVector.y * ProgrammedVector.y);
            double size_reffVector = Math.Sqrt(ReferencedVector.x * ReferencedVector.x + ReferencedVector.y * ReferencedVector.y);

            curtolerance = Math.Abs(size_reffVector / size_progVector - 1) * 100;

            if (curtolerance > tolerance)
                return false;

            return true;
        }

        /// <summary>
        /// Returns radians in (-π/2, 3π/2]. For (-1, 1), Atan(-1) = -π/4, and adding π gives 3π/4.
        /// Only the x = 0 cases avoid division by zero.
        /// </summary>
        private static double CalculateAngle(double x, double y)
        {
            if (x == 0 && y == 0)
                return 0;

            if (x == 0 && y > 0)
                return Math.PI / 2;

            if (x == 0 && y < 0)
                return -Math.PI / 2;

            if (x < 0)
                return Math.PI + Math.Atan(y / x);

            return Math.Atan(y / x);
        }

        public double CalculateCorrectionAngle()
        {
            return CalculateCorrectionAngle(ProgrammedVector, ReferencedVector);
        }

        /// <summary>
        /// Angle from the programmed to the referenced vector. Because it is not normalized, it can
        /// exceed ±π; for example, 3π/4 - (-π/4) = π.
        /// </summary>
        private double CalculateCorrectionAngle(BaseXYVector progVector, BaseXYVector reffVector)
        {
            double angle_progVector = CalculateAngle(progVector.x, progVector.y);
            double angle_reffVector = CalculateAngle(reffVector.x, reffVector.y);

            return angle_reffVector - angle_progVector;
        }

        private double[,] CalculateMatrix(BaseXYVector progVector, BaseXYVector reffVector)
        {
            double[,] matrix = new double[2, 2];
            double angle_rad = CalculateCorrectionAngle(progVector, reffVector);

            double scale = 1.0;

            // Create translation matrix
            matrix[0, 0] = scale * Math.Cos(angle_rad);
            // Scale is fixed at 1, so this is a pure rotation: lengths are kept, and any length
            // difference found by Verify is not applied.
            matrix[0, 1] = scale * -1 * Math.Sin(angle_rad);
            matrix[1, 0] = scale * Math.Sin(angle_rad);
            matrix[1, 1] = scale * Math.Cos(angle_rad);

            return matrix;
        }

        public void Calculate()
        {
            calcmatrix = CalculateMatrix(ProgrammedVector, ReferencedVector);
        }

        public Position CalculateOriginalToFiducialPosition(Position pos, bool correctpAxis = true)
        {
            if (ProgrammedVector == null || ReferencedVector == null)
                return pos;

            Position newpos = new Position(pos);

            newpos.x = pos.x * calcmatrix[0, 0] + pos.y * calcmatrix[0, 1];
            newpos.y = pos.x * calcmatrix[1, 0] + pos.y * calcmatrix[1, 1];

            if (correctpAxis == true)
            {
                // Converts the radian angle to degrees and subtracts it from the p axis. Results
                // of 360 or more are wrapped, so 350 - (-20) = 370 becomes 10, but negative
                // results are left unwrapped.
                double dAngle = CalculateCorrectionAngle(ProgrammedVector, ReferencedVector) / (Math.PI / 180);
                double calcAngle = pos.p - dAngle;

                newpos.p = calcAngle < 360 ? calcAngle : calcAngle % 360;
            }

            return newpos;
        }

        public Position CalculateFiducialToOriginalPosition(Position pos, bool correctpAxis = true)
        {
            if (ProgrammedVector == null || ReferencedVector == null)
                return pos;

            Position newpos = new Position(pos);

            /*
             * Implement inversion of matrix multiplication
             * x = M(inverse) x x-controller;
             */

            double det = calcmatrix[0, 1] * calcmatrix[1, 0] - calcmatrix[1, 1] * calcmatrix[0, 0];
            // For a rotation matrix, this determinant is -sin² - cos² = -1. It is zero only while
            // calcmatrix is still all zeros.
            if (det == 0)
            {
                throw new ApplicationException("Matrix determinant cannot be zero. Calculation from fiducial to original position not possible");
            }

            // With det = -1, this gives x = cos·x + sin·y and y = cos·y - sin·x, which is the
            // inverse rotation.
            newpos.x = (calcmatrix[0, 1] * pos.y - calcmatrix[1, 1] * pos.x) / det;
            newpos.y = (calcmatrix[1, 0] * pos.x - calcmatrix[0, 0] * pos.y) / det;

            if (correctpAxis == true)
            {
                // Swapping the vectors negates the angle, so p is turned back by the same number
                // of degrees that the forward conversion subtracted.
                double dAngle = CalculateCorrectionAngle(ReferencedVector, ProgrammedVector) / (Math.PI / 180);
                double calcAngle = pos.p - dAngle;

                newpos.p = calcAngle < 360 ? calcAngle : calcAngle % 360;
            }

            return newpos;
        }
        #endregion

    }
}
