/*
 * Drives GlobeDisplayEffect on a new AxGlobeControl and reads the sun back both from the effect
 * and from the globe display's IGlobeDisplayRendering. This checks the position computed from the
 * day-of-year tables where the globe actually receives it. The test then checks that a disabled
 * sun ignores new positions, and that colours and transition altitudes read back as they were set.
 */
using System;
using System.Drawing;
using BackgroundControl.LayerMangement;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.GlobeCore;
using Xunit;

namespace BackgroundControl.Tests
{
    public class GlobeDisplayEffectTests
    {
        [Fact]
        public void SunStandsWhereTheTablesSayAndColoursAndAltitudesComeBackAsSet()
        {
            AxGlobeControl globe = new AxGlobeControl();
            GlobeDisplayEffect effect = new GlobeDisplayEffect(globe);
            IGlobeDisplayRendering rendering = (IGlobeDisplayRendering)globe.GlobeDisplay;
            double latitude, longitude;

            // 2026-03-22 15:40 UTC: day of the year 81, d = 81 + 15.6667/24 = 81.65278, between the
            // table days 81 and 86 (t = 0.130556): declination 0.36 + 1.97t = 0.6171944°, equation of
            // time -7.18 + 1.51t = -6.982861 min, longitude -15 × (3.6666667 - 0.1163810).
            effect.EnableSun(new DateTime(2026, 3, 22, 15, 40, 0, DateTimeKind.Utc));
            // Here 3.6666667 is the hours past noon and 0.1163810 is the equation of time in hours
            // (6.982861 / 60). So -15 × 3.5502857 gives the -53.2542847° checked below.
            rendering.GetSunPosition(out latitude, out longitude);
            Assert.True(effect.IsSunEnable);
            Assert.Equal(0.6171944, latitude, 7);
            Assert.Equal(-53.2542847, longitude, 7);

            // January 1, 12:00 lies in the first table segment (days 1 to 6); X is the longitude.
            effect.EnableSun(new DateTime(2027, 1, 1, 12, 0, 0, DateTimeKind.Utc));
            // At noon the hour term is zero, so the longitude comes from the equation of time
            // alone: 0.864 / 15 = 0.0576 h, which is an equation of time of -3.456 min. Y is the
            // declination.
            Assert.Equal(0.864, effect.GetSunPosition().X, 9);
            Assert.Equal(-23.011, effect.GetSunPosition().Y, 9);

            // With the sun off, a new position is ignored.
            effect.DisableSun();
            effect.SetSunPosition(10, 20);
            rendering.GetSunPosition(out latitude, out longitude);
            // The globe's latitude is still the January 1 declination.
            Assert.Equal(-23.011, latitude, 9);

            effect.SunColor = Color.FromArgb(51, 102, 153);
            effect.LowBackgroundColor = Color.FromArgb(1, 2, 3);
            effect.BackgroundColor = Color.FromArgb(250, 251, 252);
            // ToArgb compares only the colour values, since Color equality also takes into account
            // whether a colour is named.
            Assert.Equal(Color.FromArgb(51, 102, 153).ToArgb(), effect.SunColor.ToArgb());
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), effect.LowBackgroundColor.ToArgb());
            Assert.Equal(Color.FromArgb(250, 251, 252).ToArgb(), effect.BackgroundColor.ToArgb());

            effect.LowBackgroundTransitionAltitude = 1000;
            effect.HighBackgroundTransitionAltitude = 5000;
            Assert.Equal(1000, effect.LowBackgroundTransitionAltitude);
            Assert.Equal(5000, effect.HighBackgroundTransitionAltitude);
        }
    }
}
