/*
 * Vector and Eci hold values fixed at construction. Eci.ToGeo turns the inertial position at its
 * stored time into latitude, longitude and altitude. It rotates by Greenwich mean sidereal time
 * and iterates latitude on the WGS-72 ellipsoid. Velocity is carried but not used by ToGeo.
 */
using System;

namespace BackgroundControl.SatTrack.Algorithm.OrbitModel.Core
{
    /// <summary>
    /// 三维矢量（千米或千米/秒）。
    /// </summary>
    public class Vector
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// 地心惯性坐标（真赤道平春分点），带其时刻（UTC）。
    /// </summary>
    public class Eci
    {
        #region WGS-72 椭球
        private const double EarthRadiusKm = 6378.135;
        private const double Flattening = 1.0 / 298.26;
        #endregion

        private Vector position;
        private Vector velocity;
        private DateTime time;

        /// <summary>
        /// 位置（千米）
        /// </summary>
        public Vector Position
        {
            get { return position; }
        }

        /// <summary>
        /// 速度（千米/秒）
        /// </summary>
        public Vector Velocity
        {
            get { return velocity; }
        }

        public Eci(Vector position, Vector velocity, DateTime time)
        {
            this.position = position;
            this.velocity = velocity;
            this.time = time;
        }

        /// <summary>
        /// 转为地理坐标：经度由该时刻的格林尼治平恒星时求得，纬度与高度相对椭球。
        /// </summary>
        public CoordGeo ToGeo()
        {
            //格林尼治平恒星时（IAU 1982），单位为时秒
            double t = (time.ToUniversalTime() - new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc)).TotalDays / 36525.0;
            double gmstSeconds = 67310.54841 + (876600.0 * 3600 + 8640184.812866) * t + 0.093104 * t * t - 6.2e-6 * t * t * t;
            // 240 seconds of time make one degree (86400 s to 360°); a negative remainder for
            // earlier times is corrected two lines down.
            double gmst = (gmstSeconds / 240.0 * Math.PI / 180.0) % (2 * Math.PI);

            double longitude = Math.Atan2(position.Y, position.X) - gmst;
            // IEEERemainder maps into −π to π, so 200° becomes −160°.
            longitude = Math.IEEERemainder(longitude, 2 * Math.PI);

            double e2 = Flattening * (2 - Flattening);
            double rho = Math.Sqrt(position.X * position.X + position.Y * position.Y);
            double latitude = Math.Atan2(position.Z, rho);
            // Starts from geocentric latitude and runs a fixed 10 passes with no convergence test.
            for (int i = 0; i < 10; i++)
            {
                double sin = Math.Sin(latitude);
                latitude = Math.Atan2(position.Z + EarthRadiusKm * e2 * sin / Math.Sqrt(1 - e2 * sin * sin), rho);
            }
            double sinLat = Math.Sin(latitude);
            // Height above the ellipsoid: ρ·cos φ + z·sin φ − a·√(1 − e²sin²φ).
            double altitude = rho * Math.Cos(latitude) + position.Z * sinLat
                - EarthRadiusKm * Math.Sqrt(1 - e2 * sinLat * sinLat);

            return new CoordGeo(latitude * 180.0 / Math.PI, longitude * 180.0 / Math.PI, altitude);
        }
    }
}
