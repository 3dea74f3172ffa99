using System.Globalization;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A vector in space: x, y and z, e.g. the offset from the tool to a camera.
    /// </summary>
    [XmlInclude(typeof(BaseXYZPVector))]
    public class BaseXYZVector : BaseXYVector
    {
        private double _z;

        public double z
        {
            get { return _z; }
            set { SetComponent(ref _z, value); }
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && ((BaseXYZVector)obj).z == z;
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() * 397) ^ z.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, ", z={0}", z);
        }
    }
}
