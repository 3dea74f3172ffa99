using System;
using System.Globalization;
using System.Xml;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A stage position kept per sensor (e.g. its initial, unload or clean position): the XYZ
    /// position and whether it is used. Stored as part of <see cref="SensorSpecificStorage"/>.
    /// </summary>
    public class SensorSpecificPosition : SimpleINotifyPropertyChangedImplementation, IEquatable<SensorSpecificPosition>
    {
        private bool _enabled;

        /// <summary>
        /// The name says which position this is, e.g. "Initial position"; it is not stored.
        /// </summary>
        public SensorSpecificPosition(string name)
        {
            Name = name;
            Vector = new BaseXYZVector();
        }

        public string Name { get; }

        /// <summary>
        /// The position; filled in place by ReadXml and by teaching, so bindings keep the instance.
        /// </summary>
        public BaseXYZVector Vector { get; }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        /// <summary>
        /// True while the position is as constructed: not enabled and at (0, 0, 0).
        /// </summary>
        public bool HasDefaultValue()
        {
            return !Enabled && Vector.x == 0 && Vector.y == 0 && Vector.z == 0;
        }

        /// <summary>
        /// Reads the child elements up to the end tag named elementName, which is left for the caller
        /// (ReadString stops on each child's own end tag). A missing child keeps its current value.
        /// </summary>
        public void ReadXml(XmlReader reader, string elementName)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName)
                    return;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // A bad value keeps the current one; the next element is read as usual, as the
                    // reader of the enclosing object expects.
                    try
                    {
                        switch (reader.Name)
                        {
                            case "Enabled":
                                Enabled = bool.Parse(reader.ReadString());
                                break;
                            case "x":
                                Vector.x = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "y":
                                Vector.y = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                break;
                            case "z":
                                Vector.z = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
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
        /// Writes the children of the position's element; the caller writes the element itself.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Enabled", Enabled.ToString());
            writer.WriteElementString("x", Vector.x.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("y", Vector.y.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("z", Vector.z.ToString("R", CultureInfo.InvariantCulture));
        }

        public bool Equals(SensorSpecificPosition other)
        {
            return other != null && Enabled == other.Enabled && Vector.Equals(other.Vector);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SensorSpecificPosition);
        }

        public override int GetHashCode()
        {
            return (Vector.GetHashCode() * 397) ^ Enabled.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1}{2}", Name, Vector, Enabled ? "" : " (disabled)");
        }
    }
}
