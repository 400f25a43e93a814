/*
 * Computes the shortest distance in metres and the starting direction between two GPSRecord
 * positions on a given ellipsoid. It holds no state: each call converts the latitudes to reduced
 * latitudes and refines the longitude difference on the auxiliary sphere until it settles. Series
 * terms then turn the final arc into a length. CalculateGeodeticMeasurement only forwards to
 * CalculateGeodeticCurve.
 */
using System;

namespace LoggerLib.Gavaghan.Geodesy
{
    /// <summary>
    /// Distance and direction between two positions on an ellipsoid, by Vincenty's inverse
    /// formula.
    /// </summary>
    public static class GeodeticCalculator
    {
        /// <summary>
        /// The loop ends when lambda changes by at most 1e-12 radians, or after 200 passes; in that
        /// case the values from the last pass are used as they stand.
        /// </summary>
        private const double Tolerance = 1e-12;
        private const int MaxIterations = 200;

        /// <summary>
        /// The curve from start to end. Coincident points give distance 0 and azimuth 0.
        /// </summary>
        public static GeodeticCurve CalculateGeodeticCurve(Ellipsoid ellipsoid, GPSRecord start, GPSRecord end)
        {
            double a = ellipsoid.SemiMajorAxis;
            double b = ellipsoid.SemiMinorAxis;
            double f = ellipsoid.Flattening;

            // Reduced latitudes and the difference in longitude.
            double u1 = Math.Atan((1 - f) * Math.Tan(toRadians(start.Latitude)));
            double u2 = Math.Atan((1 - f) * Math.Tan(toRadians(end.Latitude)));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1);
            double sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);
            double l = toRadians(end.Longitude - start.Longitude);

            // The first guess is the plain longitude difference, and each pass corrects it by a
            // term that scales with the flattening.
            double lambda = l;
            double sinLambda, cosLambda, sinSigma, cosSigma, sigma, cos2Alpha, cos2SigmaM;
            int iterations = 0;
            double previousLambda;
            do
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                double t1 = cosU2 * sinLambda;
                double t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(t1 * t1 + t2 * t2);
                // Returning here keeps the divisions by sinSigma below from dividing by zero.
                if (sinSigma == 0)
                {
                    return new GeodeticCurve(0, 0);
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cos2Alpha = 1 - sinAlpha * sinAlpha;
                // On the equator cos2Alpha is 0 and the term has no meaning.
                cos2SigmaM = cos2Alpha == 0 ? 0 : cosSigma - 2 * sinU1 * sinU2 / cos2Alpha;
                double c = f / 16 * cos2Alpha * (4 + f * (4 - 3 * cos2Alpha));
                previousLambda = lambda;
                lambda = l + (1 - c) * f * sinAlpha
                         * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
            } while (Math.Abs(lambda - previousLambda) > Tolerance && ++iterations < MaxIterations);

            // Uses cos2Alpha from the last pass; (a*a - b*b) / (b*b) is the square of the second
            // eccentricity.
            double uSquared = cos2Alpha * (a * a - b * b) / (b * b);
            double bigA = 1 + uSquared / 16384 * (4096 + uSquared * (-768 + uSquared * (320 - 175 * uSquared)));
            double bigB = uSquared / 1024 * (256 + uSquared * (-128 + uSquared * (74 - 47 * uSquared)));
            // Both bigA and bigB depend only on uSquared; on the equator uSquared is 0, so bigA is
            // 1 and bigB is 0.
            double deltaSigma = bigB * sinSigma
                                * (cos2SigmaM + bigB / 4
                                   * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)
                                      - bigB / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma)
                                      * (-3 + 4 * cos2SigmaM * cos2SigmaM)));
            // With deltaSigma at 0, the distance is simply b times sigma.
            double distance = b * bigA * (sigma - deltaSigma);

            // This reuses sinLambda and cosLambda from the converged pass, so the azimuth is the
            // direction at the start point.
            double azimuth = toDegrees(Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda));
            // Atan2 gives -180 to 180 degrees; for example, -90 (due west) becomes 270.
            if (azimuth < 0)
            {
                azimuth += 360;
            }
            return new GeodeticCurve(distance, azimuth);
        }

        /// <summary>
        /// The same curve as CalculateGeodeticCurve; heights are not taken into account.
        /// </summary>
        public static GeodeticCurve CalculateGeodeticMeasurement(Ellipsoid ellipsoid, GPSRecord start, GPSRecord end)
        {
            // Only latitude and longitude are read, so the result equals CalculateGeodeticCurve.
            return CalculateGeodeticCurve(ellipsoid, start, end);
        }

        private static double toRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static double toDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }
    }
}
