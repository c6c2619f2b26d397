/*
 * Checks the orbit code against a published SGP4 case and against itself.
 * satOrbit.GetTrackCollection builds tables of states per time scale, and satTrack answers
 * positions either from those tables or from the model. Eci.ToGeo turns an inertial position into
 * latitude, longitude and altitude. An orbit whose perigee lies inside the earth makes
 * GetTrackCollection throw DecayException.
 */
using System;
using System.Collections;
using BackgroundControl.SatTrack.Algorithm.OrbitModel.Core;
using BackgroundControl.SatTrack.Entities;
using Xunit;

namespace BackgroundControl.Tests
{
    public class OrbitTests
    {
        // The published SGP4 case of ../shared/sgp4-verification.txt.
        public const string Line1 = "1 00005U 58002B   00179.78495062  .00000023  00000-0  28098-4 0  4753";
        public const string Line2 = "2 00005  34.2682 348.7242 1859667 331.7664  19.3264 10.82419157413667";

        [Fact]
        public void TrackTablesHoldPublishedSgp4ValuesAtEveryScale()
        {
            satOrbit orbit = new satOrbit("00005", Line1, Line2);
            // The window opens 360 minutes after epoch, the time whose published state is listed
            // below, and lasts two minutes.
            DateTime start = orbit.orbit.EpochTime.AddMinutes(360);
            Hashtable tables = orbit.GetTrackCollection(start, start.AddMinutes(2));

            // Row 0 is the window start. Columns 3 to 5 hold position in km and columns 6 to 8
            // velocity in km/s, checked to within 1 m and 1 mm/s.
            double[,] seconds = (double[,])tables["OneSecond"];
            double[] expected = { -7154.03120202, -3783.17682504, -3536.19412294, 4.741887409, -4.151817765, -2.093935425 };
            for (int c = 0; c < 3; c++)
            {
                Assert.InRange(seconds[0, 3 + c] - expected[c], -0.001, 0.001);
                Assert.InRange(seconds[0, 6 + c] - expected[3 + c], -1e-6, 1e-6);
            }
            // Row k of a coarser table lies k × scale seconds after the window start.
            double[,] tenSeconds = (double[,])tables["TenSecond"];
            // 50 one-second rows span the same time as 5 ten-second rows, so all nine columns must
            // match exactly.
            for (int c = 0; c < 9; c++)
                Assert.Equal(seconds[50, c], tenSeconds[5, c]);
        }

        [Fact]
        public void TableModeMovesItsWindowOnAndAgreesWithTheModel()
        {
            satOrbit orbit = new satOrbit("00005", Line1, Line2);
            DateTime start = orbit.orbit.EpochTime.AddMinutes(360), end = start.AddMinutes(2);
            satTrack model = new satTrack("5", orbit.GetTrackCollection(start, end), start, end, start, end, orbit);
            satTrack table = new satTrack("5", orbit.GetTrackCollection(start, end), start, end, start, end, orbit);
            // Both tracks get identical tables; only this one is switched to reading them, at the
            // ten-second scale.
            table.ReadFromDB = true;
            table.CurScale = satOrbitScale.TenSecond;

            // Past the first window's ten-second table (120 rows from start).
            DateTime later = start.AddSeconds(1250);
            // 1250 s is 125 ten-second steps, five past the last row. The table track must
            // therefore move its window before it can answer, while the model track computes the
            // state directly.
            double[] fromTable = table.GetPosition(later);
            double[] fromModel = model.GetPosition(later);
            for (int c = 0; c < 3; c++)
                Assert.Equal(fromModel[c], fromTable[c], 9);
        }

        [Fact]
        public void ToGeoTurnsBySiderealTimeAndMeasuresFromTheEllipsoid()
        {
            // At 2000-01-01 12:00 UTC the sidereal angle is 67310.54841 s / 240 = 280.46061837°.
            DateTime j2000 = new DateTime(2000, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            Vector still = new Vector(0, 0, 0);
            // A still point on the x axis: its longitude is the sidereal angle turned back (360 −
            // 280.46061837 = 79.53938163°), and its altitude is its distance less the 6378.135 km
            // equatorial radius.
            CoordGeo equator = new Eci(new Vector(7000, 0, 0), still, j2000).ToGeo();
            Assert.Equal(0, equator.Latitude, 9);
            Assert.Equal(360 - 280.46061837, equator.Longitude, 6);
            Assert.Equal(7000 - 6378.135, equator.Altitude, 6);

            // 100 km above geodetic latitude 40°, 10° east of the x axis, on the WGS-72 ellipsoid.
            double e2 = (2 - 1 / 298.26) / 298.26, lat = 40 * Math.PI / 180, east = 10 * Math.PI / 180;
            // The point comes from the geodetic-to-Cartesian formulas, with e² = f(2 − f) for f =
            // 1/298.26 and n the prime-vertical radius. ToGeo must give back 40° and 100 km, and a
            // longitude 10° east of the first case.
            double n = 6378.135 / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            double rho = (n + 100) * Math.Cos(lat);
            Vector point = new Vector(rho * Math.Cos(east), rho * Math.Sin(east), (n * (1 - e2) + 100) * Math.Sin(lat));
            CoordGeo north = new Eci(point, still, j2000).ToGeo();
            Assert.Equal(40, north.Latitude, 6);
            Assert.Equal(370 - 280.46061837, north.Longitude, 6);
            Assert.Equal(100, north.Altitude, 6);
        }

        [Fact]
        public void PerigeeBelowTheSurfaceThrowsDecayException()
        {
            // a(1 − e) is about 6191 km, below the earth's radius.
            satOrbit orbit = new satOrbit("LOW",
                "1 99999U 26001A   26340.00000000  .00000000  00000-0  00000-0 0  0000",
                "2 99999  51.6000   0.0000 0500000   0.0000   0.0000 16.50000000    00");
            DateTime epoch = orbit.orbit.EpochTime;
            // 16.5 revolutions a day gives a semi-major axis of about 6517 km, and e = 0.05 puts
            // perigee at 95% of that. The exception carries the name passed as satOrbit's first
            // argument.
            DecayException e = Assert.Throws<DecayException>(() => orbit.GetTrackCollection(epoch, epoch.AddSeconds(10)));
            Assert.Equal("LOW", e.SatelliteName);
        }
    }
}
