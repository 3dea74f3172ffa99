using System.Globalization;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// How the tool searches the surface: it lands with the given force and speed and travels
    /// at most the given distance.
    /// </summary>
    public class TouchdownParameters
    {
        public double LandingForce { get; set; }

        public double LandingSpeed { get; set; }

        public double MaxDistanceFindSurface { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "landing force {0}, landing speed {1}, max distance {2}", LandingForce, LandingSpeed, MaxDistanceFindSurface);
        }
    }
}
