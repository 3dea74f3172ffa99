using System;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.Helpers
{
    /// <summary>
    /// Class to do calculations for position and angle conversions.
    /// </summary>
    public static class CalculationsForPosition
    {
        private const double pullHookCompensationAngle=90d;
        /// <summary>
        /// Calculates the actual percentage position.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPointVector">The end point vector.</param>
        /// <param name="distanceFromStartPointAsPercentage">The distance from start point as percentage.</param>
        /// <returns></returns>
        public static Position CalculateActualPercentagePosition(Position startPoint, BaseXYZVector endPointVector, double distanceFromStartPointAsPercentage)
        {
            try
            {
                if (startPoint!=null && endPointVector!=null)
                {
                    Position actualpercentagepos = new Position();
                    // The percentage scales the end point vector, so 50 with a start x of 10 and a
                    // vector x of 4 gives 12.
                    actualpercentagepos.x = startPoint.x + (distanceFromStartPointAsPercentage / 100) * endPointVector.x;
                    actualpercentagepos.y = startPoint.y + (distanceFromStartPointAsPercentage / 100) * endPointVector.y;
                    actualpercentagepos.z = startPoint.z + (distanceFromStartPointAsPercentage / 100) * endPointVector.z;
                    return actualpercentagepos;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the Roration value based on DetectMode.
        /// </summary>
        /// <param name="wireDetectMode">If set to <c>true</c> [Detect mode is wire detect].</param>
        /// <param name="distanceFrom">The distance from.</param>
        /// <param name="actualPercentagePosition">The actual percentage position by user.</param>
        /// <param name="clockwise">If set to <c>true</c> [clockwise].</param>
        /// <param name="left">If set to <c>true</c> [left].</param>
        /// <param name="endPointVector">The end point vector.</param>
        /// <returns></returns>
        public static Position CalculateDistanceFromWireVector(bool wireDetectMode, double distanceFrom, Position actualPercentagePosition, bool clockwise, bool left, BaseXYZVector endPointVector)
        {
            try
            {
                if (wireDetectMode && endPointVector != null)
                {
                    double angle = 0;
                    if ((endPointVector.x == 0) && (endPointVector.y== 0))
                    {
                        // A vector of zero length has no direction, so this throws and the method
                        // returns null through the catch below.
                        throw new ArgumentNullException();                        
                    }
                    else
                    {
                        angle = CalculateAngleInRadiansFromVector(endPointVector);
                    }
                    double sigmaangle = AngleToSigmaAngle(SiUnitsBase.DegreesFromRadians(angle),wireDetectMode, clockwise);
                    Position distancefromwire = null;
                    BaseXYVector vectorfromwire = new BaseXYVector { x = endPointVector.x, y = endPointVector.y };
                    double vectormagnitude = vectorfromwire.Distance();
                    // k scales the vector to the requested distance; a vector of length 5 and a
                    // distance of 2 give k of 0.4.
                    double k = vectormagnitude == 0 ? 0 : (distanceFrom / vectormagnitude);
                    // The first offset is the vector turned a quarter turn anticlockwise, the
                    // second the same offset pointing the other way, so each lies at the requested
                    // distance to one side of the wire.
                    BaseXYVector approxBetweenvector = new BaseXYVector { x = (-k * vectorfromwire.y), y = (k * vectorfromwire.x) };
                    BaseXYVector oppositeBetweenvector = new BaseXYVector { x = (k * vectorfromwire.y), y = (-k * vectorfromwire.x) };
                    // The side and the rotation direction together choose the offset, and two of
                    // the four cases turn the angle by a further 180 degrees.
                    if (clockwise)
                    {
                        if (left)
                        {
                            distancefromwire = new Position { x = approxBetweenvector.x + actualPercentagePosition.x, y = approxBetweenvector.y + actualPercentagePosition.y, z = actualPercentagePosition.z , p= sigmaangle };
                        }
                        else
                        {
                            distancefromwire = new Position { x = oppositeBetweenvector.x + actualPercentagePosition.x, y = oppositeBetweenvector.y + actualPercentagePosition.y, z = actualPercentagePosition.z, p= sigmaangle + 180 };
                        }
                    }
                    else
                    {
                        if (left)
                        {
                            distancefromwire = new Position { x = approxBetweenvector.x + actualPercentagePosition.x, y = approxBetweenvector.y + actualPercentagePosition.y, z = actualPercentagePosition.z, p = sigmaangle + 180 };
                        }
                        else
                        {
                            distancefromwire = new Position { x = oppositeBetweenvector.x + actualPercentagePosition.x, y = oppositeBetweenvector.y + actualPercentagePosition.y, z = actualPercentagePosition.z, p = sigmaangle };
                        }
                    }
                    return distancefromwire;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Calculates the angle in radians from vector.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <returns></returns>
        public static double CalculateAngleInRadiansFromVector(BaseXYVector vector)
        {
            // With x of zero, any y that is not positive, including zero, gives three quarters of
            // a turn.
            if (vector.x == 0)
            {
                if (vector.y > 0)
                {
                    return Math.PI/2;
                }
                else
                {
                    return (3*Math.PI)/2;
                }
            }
            else
            {
                return Math.Atan2(vector.y,vector.x);
                
            }
        }

        /// <summary>
        /// Returns the Angle to sigma angle.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="wireDetectMode">If set to <c>true</c> [wireDetectMode].</param>
        /// <param name="clockWise">If set to <c>true</c> [clockWise].</param>
        /// <returns></returns>
        public static double AngleToSigmaAngle(double angle, bool wireDetectMode, bool clockWise)
        {
            // The sign flip makes anticlockwise rotation positive; in wire detect mode the axis is
            // then moved 90 degrees, so 30 becomes 60.
            double convertedangle = -1 * angle; //set left rotation as positive.
            if (wireDetectMode)
            {
                // The C# remainder keeps the sign of the dividend, so results can be negative, for
                // example -30 for an input of 120.
                convertedangle = (convertedangle + pullHookCompensationAngle) % 360; //reset axis to 90 from x(i.e 0).
            }
            return convertedangle;

        }

        /// <summary>
        /// Halcons the angle to sigma angle.
        /// </summary>
        /// <param name="calchalconangle">The calchalconangle.</param>
        /// <param name="wireDetectMode">If set to <c>true</c> [wire detect mode].</param>
        /// <param name="clockWise">If set to <c>true</c> [clock wise].</param>
        /// <param name="ignoreRotation">If set to <c>true</c> [ignore rotation].</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="quadrant">The quadrant.</param>
        /// <returns></returns>
        public static double HalconAngleToSigmaAngle(double calchalconangle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition, ENTestQuadrant quadrant)
        {
            double convertedangle = -1 * calchalconangle; //set left rotation as positive.           
            if (wireDetectMode)
            {
                // In wire detect mode, every quadrant except B is turned by 180 degrees before the
                // 90 degree axis shift.
                if(quadrant != ENTestQuadrant.B)
                {
                    convertedangle = (convertedangle+ 180) % 360; 
                }
                convertedangle = (convertedangle + pullHookCompensationAngle) % 360; //reset axis to 90 from x(i.e 0).
                convertedangle = clockWise ? convertedangle : (convertedangle + 180) % 360;                
            }
            else
            {
                // When rotation is ignored, the start position angle replaces the converted angle,
                // so the input angle has no effect.
                if (ignoreRotation)
                {
                    convertedangle = startPosition.p;
                }
                if (quadrant == ENTestQuadrant.B)
                {
                    convertedangle = (convertedangle + 180) % 360;
                }
            }
            return convertedangle;
        }

        /// <summary>
        /// Sigmas the angle to angle.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="wireDetectMode">If set to <c>true</c> [wire detect mode].</param>
        /// <param name="clockWise">If set to <c>true</c> [clock wise].</param>
        /// <param name="ignoreRotation">If set to <c>true</c> [ignore rotation].</param>
        /// <param name="startPosition">The start position.</param>
        /// <returns></returns>
        public static double SigmaAngleToAngle(double angle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition)
        {
            double angleconverted = angle;
            if (wireDetectMode)
            {
                // The steps here undo the ones in the matching conversion to the sigma angle in
                // reverse order, ending with the sign flip.
                angleconverted = clockWise ? angle : (angle - 180) % 360;
                angleconverted = (angleconverted - pullHookCompensationAngle) % 360;
            }
            else if (ignoreRotation)
            {
                angleconverted = startPosition.p;
            }
            angleconverted /= -1;
            return angleconverted;
        }

        /// <summary>
        /// Sigmas the angle to halcon angle.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="wireDetectMode">If set to <c>true</c> [wire detect mode].</param>
        /// <param name="clockWise">If set to <c>true</c> [clock wise].</param>
        /// <param name="ignoreRotation">If set to <c>true</c> [ignore rotation].</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="quadrant">The quadrant.</param>
        /// <returns></returns>
        public static double SigmaAngleToHalconAngle(double angle, bool wireDetectMode, bool clockWise, bool ignoreRotation, Position startPosition, ENTestQuadrant quadrant)
        {
            double angleconverted = angle;
            if (wireDetectMode)
            {
                angleconverted = clockWise ? angle : (angle - 180) % 360;
                angleconverted = (angleconverted - pullHookCompensationAngle) % 360;
                // In wire detect mode, every quadrant except B is turned back by 180 degrees, as
                // in the conversion from the vision angle.
                if (quadrant != ENTestQuadrant.B)
                {
                    angleconverted = (angleconverted- 180) % 360;
                }
            }
            else
            {
                if (ignoreRotation)
                {
                    angleconverted = startPosition.p;
                }
                // The turn for quadrant B is added here, not subtracted, and is applied before the
                // final sign flip.
                if (quadrant == ENTestQuadrant.B)
                {
                    angleconverted = (angleconverted + 180) % 360;
                }
            }
            angleconverted /= -1;
            return angleconverted;
        }
    }
}
