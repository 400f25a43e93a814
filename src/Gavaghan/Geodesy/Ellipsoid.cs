namespace LoggerLib.Gavaghan.Geodesy
{
    /// <summary>
    /// A reference ellipsoid, given by its semi-major axis in metres and its flattening.
    /// </summary>
    public class Ellipsoid
    {
        public static readonly Ellipsoid WGS84 = new Ellipsoid(6378137.0, 1 / 298.257223563);

        public double SemiMajorAxis { get; private set; }
        public double Flattening { get; private set; }

        public double SemiMinorAxis
        {
            get { return (1 - Flattening) * SemiMajorAxis; }
        }

        public Ellipsoid(double semiMajorAxis, double flattening)
        {
            SemiMajorAxis = semiMajorAxis;
            Flattening = flattening;
        }
    }
}
