using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A vector over the four axes: x, y, z and the rotation p (in degrees).
    /// </summary>
    [XmlInclude(typeof(Position))]
    public class BaseXYZPVector : BaseXYZVector
    {
        private double _p;

        public BaseXYZPVector()
        {
        }

        /// <summary>
        /// Copies all four components of the given vector.
        /// </summary>
        public BaseXYZPVector(BaseXYZPVector other)
        {
            x = other.x;
            y = other.y;
            z = other.z;
            p = other.p;
        }

        public double p
        {
            get { return _p; }
            set { SetComponent(ref _p, value); }
        }

        /// <summary>
        /// True while all four components are 0.
        /// </summary>
        public bool IsDefault()
        {
            return x == 0 && y == 0 && z == 0 && p == 0;
        }

        /// <summary>
        /// Reads the components from the children of the element the reader is on and stops on
        /// that element's end tag, which is left for the caller. A missing component keeps its value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;

            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // A bad value keeps the current one; the next element is read as usual, as the
                    // reader of the enclosing object expects.
                    try
                    {
                        switch (reader.Name)
                        {
                            case "x":
                                x = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "y":
                                y = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "z":
                                z = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "p":
                                p = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes the components as child elements; the caller writes the element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("x", x.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("y", y.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("z", z.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("p", p.ToString("R", CultureInfo.InvariantCulture));
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ((BaseXYZPVector)obj).p == p;
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() * 397) ^ p.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", p={0}", p);
        }
    }
}
