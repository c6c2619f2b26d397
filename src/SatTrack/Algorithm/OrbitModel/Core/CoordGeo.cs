/*
 * Immutable geodetic point set once in the constructor; Eci.ToGeo fills it with degrees and
 * kilometres above the WGS-72 ellipsoid.
 */
namespace BackgroundControl.SatTrack.Algorithm.OrbitModel.Core
{
    /// <summary>
    /// 地理坐标：纬度、经度（度，经度-180至180），高度（千米，椭球面以上）。
    /// </summary>
    public class CoordGeo
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Altitude { get; private set; }

        public CoordGeo(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }
    }
}
