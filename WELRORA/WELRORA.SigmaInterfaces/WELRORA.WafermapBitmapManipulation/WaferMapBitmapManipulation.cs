using System;
using System.Collections.Generic;
using System.Drawing;
using WELRORA.SigmaInterfaces;
using WPoint = System.Windows.Point;

namespace WELRORA.WafermapBitmapManipulation
{
    /// <summary>
    /// Marks wafer map geometry on a camera picture of a die. Stage positions (meters) become
    /// pixels around the picture centre, which shows the stage position it was taken at; the size
    /// of a pixel in meters (X and Y) comes with each call.
    /// </summary>
    public class WaferMapBitmapManipulation
    {
        private readonly IWaferMapFormat _waferMap;
        private readonly Matrix2D _rotationMatrix;
        private readonly System.Drawing.Point _indexReferencePoint1;
        private readonly WPoint _referencePoint1;
        private readonly bool _reverseX;
        private readonly bool _reverseY;

        /// <param name="rotationMatrix">The wafer's rotation on the stage; null for none.</param>
        public WaferMapBitmapManipulation(IWaferMapFormat waferMap, Matrix2D rotationMatrix, System.Drawing.Point indexReferencePoint1,
                                          WPoint referencePoint1, bool reverseX, bool reverseY)
        {
            _waferMap = waferMap ?? throw new ArgumentNullException(nameof(waferMap));
            _rotationMatrix = rotationMatrix ?? new Matrix2D(0);
            _indexReferencePoint1 = indexReferencePoint1;
            _referencePoint1 = referencePoint1;
            _reverseX = reverseX;
            _reverseY = reverseY;
        }

        /// <summary>
        /// Draws the outline of the die (its origin plus the die pitch, rotated) in red.
        /// </summary>
        public void MarkCornerPoints(Image image, WPoint absolutePositionOfDie, WPoint pictureCentre, double pixelSizeX, double pixelSizeY)
        {
            var pitch = _waferMap.DiePitch;
            var corners = new[] { new WPoint(0, 0), new WPoint(pitch.X, 0), new WPoint(pitch.X, pitch.Y), new WPoint(0, pitch.Y) };
            var pixels = new PointF[corners.Length];
            for (int i = 0; i < corners.Length; i++)
            {
                pixels[i] = ToPixel(image, _rotationMatrix.ConvertRelativePointToAbsolutePoint(absolutePositionOfDie, corners[i]), pictureCentre, pixelSizeX, pixelSizeY);
            }
            using (var graphics = Graphics.FromImage(image))
            using (var pen = new Pen(Color.Red, 2))
            {
                graphics.DrawPolygon(pen, pixels);
            }
        }

        /// <summary>
        /// Marks the die's defects in orange; the picture is taken to be centred on the die's midpoint.
        /// </summary>
        public void MarkDefectsOnBitmap(Image image, IDie die, double pixelSizeX, double pixelSizeY)
        {
            var origin = _waferMap.GetAbsolutePositionOfDie(die.Index, _indexReferencePoint1, _referencePoint1, _rotationMatrix, _reverseX, _reverseY, out _);
            var pitch = _waferMap.DiePitch;
            var centre = _rotationMatrix.ConvertRelativePointToAbsolutePoint(origin, new WPoint(pitch.X / 2, pitch.Y / 2));
            var positions = new List<WPoint>();
            foreach (var defect in die.Defects ?? new List<IDefect>())
            {
                positions.Add(_rotationMatrix.ConvertRelativePointToAbsolutePoint(origin, defect.RelativeLocation));
            }
            MarkPositionsOnBitmap(image, positions, centre, pixelSizeX, pixelSizeY, Brushes.Orange);
        }

        /// <summary>
        /// Draws a dot for each stage position that falls in the picture.
        /// </summary>
        public void MarkPositionsOnBitmap(Image image, IEnumerable<WPoint> positions, WPoint pictureCentre, double pixelSizeX, double pixelSizeY, Brush brush)
        {
            const float radius = 4;
            using (var graphics = Graphics.FromImage(image))
            {
                foreach (var position in positions)
                {
                    var pixel = ToPixel(image, position, pictureCentre, pixelSizeX, pixelSizeY);
                    if (pixel.X >= 0 && pixel.Y >= 0 && pixel.X < image.Width && pixel.Y < image.Height)
                    {
                        graphics.FillEllipse(brush, pixel.X - radius, pixel.Y - radius, 2 * radius, 2 * radius);
                    }
                }
            }
        }

        private static PointF ToPixel(Image image, WPoint position, WPoint pictureCentre, double pixelSizeX, double pixelSizeY)
        {
            if (pixelSizeX <= 0 || pixelSizeY <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pixelSizeX), "The pixel size of the picture must be positive.");
            }
            return new PointF((float)(image.Width / 2.0 + (position.X - pictureCentre.X) / pixelSizeX),
                              (float)(image.Height / 2.0 + (position.Y - pictureCentre.Y) / pixelSizeY));
        }
    }
}
