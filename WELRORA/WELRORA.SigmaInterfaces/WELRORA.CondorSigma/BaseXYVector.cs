using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A vector in the XY plane, the base of the machine's vectors and positions. Changing a
    /// component raises PropertyChanged. Two vectors are equal when they are of the same type and
    /// have the same components.
    /// </summary>
    [XmlInclude(typeof(BaseXYZVector))]
    public class BaseXYVector : INotifyPropertyChanged
    {
        private double _x;
        private double _y;

        public event PropertyChangedEventHandler PropertyChanged;

        public double x
        {
            get { return _x; }
            set { SetComponent(ref _x, value); }
        }

        public double y
        {
            get { return _y; }
            set { SetComponent(ref _y, value); }
        }

        /// <summary>
        /// Length of the vector in the XY plane, e.g. (3, 4) gives 5.
        /// </summary>
        public double Distance()
        {
            return Math.Sqrt(x * x + y * y);
        }

        protected void SetComponent(ref double field, double value, [CallerMemberName] string propertyName = null)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override bool Equals(object obj)
        {
            return obj is BaseXYVector other && other.GetType() == GetType() && other.x == x && other.y == y;
        }

        public override int GetHashCode()
        {
            return (x.GetHashCode() * 397) ^ y.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "x={0}, y={1}", x, y);
        }
    }
}
