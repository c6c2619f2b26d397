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

            // 2026-03-22 15:40 UTC: day number 2461122, d = (2461122 + 15/24 - 1) mod 365.25 - 1 = 66.125,
            // between the table days 66 and 71: declination -5.54 + 1.95 × 0.025 = -5.49125°,
            // equation of time -11.26 + 1.25 × 0.025 = -11.22875 min, longitude -15 × (3 - 0.18714583).
            effect.EnableSun(new DateTime(2026, 3, 22, 15, 40, 0, DateTimeKind.Utc));
            rendering.GetSunPosition(out latitude, out longitude);
            Assert.True(effect.IsSunEnable);
            Assert.Equal(-5.49125, latitude, 9);
            Assert.Equal(-42.1928125, longitude, 9);

            // With the sun off, a new position is ignored.
            effect.DisableSun();
            effect.SetSunPosition(10, 20);
            rendering.GetSunPosition(out latitude, out longitude);
            Assert.Equal(-5.49125, latitude, 9);

            effect.SunColor = Color.FromArgb(51, 102, 153);
            effect.LowBackgroundColor = Color.FromArgb(1, 2, 3);
            effect.BackgroundColor = Color.FromArgb(250, 251, 252);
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
