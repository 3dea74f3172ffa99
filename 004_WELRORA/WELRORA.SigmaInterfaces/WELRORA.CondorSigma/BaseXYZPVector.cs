using System.Globalization;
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
