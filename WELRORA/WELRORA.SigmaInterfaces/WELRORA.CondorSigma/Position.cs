using System.Xml;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A machine position over the x, y, z and p axes. The static helpers return a new Position
    /// and leave their arguments unchanged.
    /// </summary>
    public class Position : BaseXYZPVector
    {
        public Position()
        {
        }

        public Position(Position position) : base(position)
        {
        }

        /// <summary>
        /// Adds per axis, e.g. x 10 plus x 2 gives x 12, and likewise for y, z and p. Null when
        /// either position is null.
        /// </summary>
        public static Position Add(Position first, Position second)
        {
            if (first == null || second == null)
            {
                return null;
            }
            return new Position { x = first.x + second.x, y = first.y + second.y, z = first.z + second.z, p = first.p + second.p };
        }

        /// <summary>
        /// Subtracts per axis (x, y, z and p). Null when either position is null.
        /// </summary>
        public static Position Subtract(Position first, Position second)
        {
            if (first == null || second == null)
            {
                return null;
            }
            return new Position { x = first.x - second.x, y = first.y - second.y, z = first.z - second.z, p = first.p - second.p };
        }

        /// <summary>
        /// Shifts the position by an offset vector, such as the tool-to-camera offset: x, y and z
        /// are added and p is kept. Without an offset the position is copied unchanged; without a
        /// position the result is null.
        /// </summary>
        public static Position AddOffset(Position position, BaseXYZVector offset)
        {
            return Shift(position, offset, 1);
        }

        /// <summary>
        /// The reverse of AddOffset: x, y and z of the offset are subtracted and p is kept.
        /// </summary>
        public static Position SubtractOffset(Position position, BaseXYZVector offset)
        {
            return Shift(position, offset, -1);
        }

        /// <summary>
        /// Reads a position written by the XmlSerializer (child elements x, y, z and p) from the
        /// element the reader is on, and leaves the reader after that element.
        /// </summary>
        public static Position FromXml(XmlReader reader)
        {
            var position = new Position();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return position;
            }
            reader.ReadStartElement();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "x":
                        position.x = reader.ReadElementContentAsDouble();
                        break;
                    case "y":
                        position.y = reader.ReadElementContentAsDouble();
                        break;
                    case "z":
                        position.z = reader.ReadElementContentAsDouble();
                        break;
                    case "p":
                        position.p = reader.ReadElementContentAsDouble();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
            return position;
        }

        private static Position Shift(Position position, BaseXYZVector offset, int sign)
        {
            if (position == null)
            {
                return null;
            }
            var result = new Position(position);
            if (offset != null)
            {
                result.x += sign * offset.x;
                result.y += sign * offset.y;
                result.z += sign * offset.z;
            }
            return result;
        }
    }
}
