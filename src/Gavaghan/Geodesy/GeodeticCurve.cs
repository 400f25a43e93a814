namespace LoggerLib.Gavaghan.Geodesy
{
    /// <summary>
    /// The shortest path between two points on an ellipsoid.
    /// </summary>
    public class GeodeticCurve
    {
        /// <summary>
        /// Length in metres.
        /// </summary>
        public double EllipsoidalDistance { get; private set; }

        /// <summary>
        /// Direction at the start, in degrees clockwise from north, from 0 up to 360.
        /// </summary>
        public double Azimuth { get; private set; }

        public GeodeticCurve(double ellipsoidalDistance, double azimuth)
        {
            EllipsoidalDistance = ellipsoidalDistance;
            Azimuth = azimuth;
        }
    }
}
