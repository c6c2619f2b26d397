/*
 * Wraps one globe control and changes its display effects: sun lighting, the sun and background
 * colors, and the altitudes at which the background color changes. Most members read or write
 * through the control's display, which the constructor casts once to IGlobeDisplayRendering;
 * BackgroundColor goes to the control's GlobeDisplay directly. A sun position can be given as
 * latitude and longitude or as a time. CalSunPosition turns a time into a subsolar point by
 * interpolating tables of the equation of time and the declination, sampled every five days. The
 * enable and set methods call Refresh on the control after placing the sun, and the set methods do
 * nothing while the sun is disabled.
 */
using System;
using System.Drawing;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.GlobeCore;

namespace BackgroundControl.LayerMangement
{
    /// <summary>
    /// 该类用于对Globe进行一些特效的处理。
    /// </summary>
    public class GlobeDisplayEffect
    {
        /// <summary>
        /// The control passed to the constructor; used for BackgroundColor and for Refresh after
        /// each sun change.
        /// </summary>
        private AxGlobeControl currentGlobeControl;

        /// <summary>
        /// The same control's GlobeDisplay viewed as IGlobeDisplayRendering; every sun, ambient,
        /// contrast, low-background and transition member goes through it.
        /// </summary>
        private IGlobeDisplayRendering pGlobeDisRend;

        #region Properties

        /// <summary>
        /// 指示当前Globe控件是否启用了太阳效果。
        /// </summary>
        public bool IsSunEnable
        {
            get { return pGlobeDisRend.IsSunEnabled; }
        }

        /// <summary>
        /// 太阳效果的光顔色。
        /// </summary>
        public Color SunColor
        {
            get
            {
                float red, green, blue;
                pGlobeDisRend.GetSunColor(out red, out green, out blue);

                // The int casts truncate each float component, and Color.FromArgb throws
                // ArgumentException if any result lies outside 0 to 255; alpha is always 255.
                return Color.FromArgb((int) red, (int) green, (int) blue);
            }

            set
            {
                // ToArgb packs the color as 0xAARRGGBB, and the masks and shifts below pick out
                // red, green and blue and drop alpha. Example: pure red gives 0xFFFF0000, so red
                // is 255 and green and blue are 0.
                var RGBValue = value.ToArgb();

                pGlobeDisRend.SetSunColor((RGBValue & 0x00ff0000) >> 16,
                    (RGBValue & 0x0000ff00) >> 8, RGBValue & 0x000000ff);
            }
        }

        /// <summary>
        /// 太阳的环境光。
        /// </summary>
        public double SunAmbientLight
        {
            get { return pGlobeDisRend.AmbientLight; }

            // The value is narrowed to float, so any precision beyond float is lost on a later
            // read.
            set { pGlobeDisRend.AmbientLight = (float) value; }
        }

        /// <summary>
        /// 太阳地光对比度。
        /// </summary>
        public int SunContrast
        {
            get { return pGlobeDisRend.SunContrast; }
            set { pGlobeDisRend.SunContrast = value; }
        }

        /// <summary>
        /// 地球背景颜色(太空区域)。
        /// </summary>
        public Color LowBackgroundColor
        {
            get
            {
                float red, green, blue;
                pGlobeDisRend.GetLowBackgroundColor(out red, out green, out blue);

                return Color.FromArgb((int) red, (int) green, (int) blue);
            }

            set
            {
                var RGBValue = value.ToArgb();

                // Same byte extraction as SunColor; the three ints go to the rendering interface
                // as the low background color.
                pGlobeDisRend.SetLowBackgroundColor((RGBValue & 0x00ff0000) >> 16,
                    (RGBValue & 0x0000ff00) >> 8, RGBValue & 0x000000ff);
            }
        }

        /// <summary>
        /// 地球背景颜色(地表区域)。
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                float red, green, blue;
                // Unlike the other colors, this one is read from and written to the control's
                // GlobeDisplay rather than the rendering interface.
                currentGlobeControl.GlobeDisplay.GetBackgroundColor(out red, out green, out blue);

                return Color.FromArgb((int) red, (int) green, (int) blue);
            }

            set
            {
                var RGBValue = value.ToArgb();

                currentGlobeControl.GlobeDisplay.SetBackgroundColor((RGBValue & 0x00ff0000) >> 16,
                    (RGBValue & 0x0000ff00) >> 8, RGBValue & 0x000000ff);
            }
        }

        /// <summary>
        /// 低背景颜色转换高度（单位：米）。
        /// </summary>
        public double LowBackgroundTransitionAltitude
        {
            get
            {
                float lowDist, hightDist;
                pGlobeDisRend.GetBackgroundTransitionDistances(out lowDist, out hightDist);

                return lowDist;
            }

            set
            {
                float lowDist, hightDist;
                // The API sets both distances in one call, so the current high value is read first
                // and written back unchanged; the two altitudes are not checked against each other
                // here.
                pGlobeDisRend.GetBackgroundTransitionDistances(out lowDist, out hightDist);
                pGlobeDisRend.SetBackgroundTransitionDistances((float) value, hightDist);
            }
        }

        /// <summary>
        /// 高背景颜色转换高度（单位：米）。
        /// </summary>
        public double HighBackgroundTransitionAltitude
        {
            get
            {
                float lowDist, hightDist;
                pGlobeDisRend.GetBackgroundTransitionDistances(out lowDist, out hightDist);

                return hightDist;
            }

            set
            {
                float lowDist, hightDist;
                // Mirror of the low setter: the current low distance is kept and only the high one
                // is replaced.
                pGlobeDisRend.GetBackgroundTransitionDistances(out lowDist, out hightDist);
                pGlobeDisRend.SetBackgroundTransitionDistances(lowDist, (float) value);
            }
        }

        #endregion

        /// <summary>
        /// 一年的纪日
        /// </summary>
        private double[] nday = new[]
        {
            1, 6, 11, 16, 21, 26, 31, 36, 41, 46,
            51, 56, 61, 66, 71, 76, 81, 86, 91, 96,
            101, 106, 111, 116, 121, 126, 131, 136, 141, 146,
            151, 156, 161, 166, 171, 176, 181, 186, 191, 196,
            201, 206, 211, 216, 221, 226, 231, 236, 241, 246,
            251, 256, 261, 266, 271, 276, 281, 286, 291, 296,
            301, 306, 311, 316, 321, 326, 331, 336, 341, 346,
            351, 356, 361, 366.0
        };

        /// <summary>
        /// 均时差（单位：分钟）。
        /// </summary>
        private double[] eqt = new[]
        {
            -3.23, -5.49, -7.6, -9.48, -11.09, -12.39, -13.34, -13.95, -14.23, -14.19,
            -13.85, -13.22, -12.35, -11.26, -10.01, -8.64, -7.18, -5.67, -4.16, -2.69,
            -1.29, -0.02, 1.1, 2.05, 2.8, 3.33, 3.63, 3.68, 3.49, 3.09, 2.48, 1.71,
            0.79, -0.24, -1.33, -2.41, -3.45, -4.39, -5.2, -5.84, -6.28, -6.49,
            -6.44, -6.15, -5.6, -4.82, -3.81, -2.6, -1.19, 0.36, 2.03, 3.76, 5.54,
            7.31, 9.04, 10.69, 12.2, 13.53, 14.65, 15.52, 16.12, 16.41, 16.36,
            15.95, 15.19, 14.09, 12.67, 10.93, 8.93, 6.7, 4.32, 1.86, -0.62, -3.23
        };

        /// <summary>
        /// 太阳赤纬。
        /// </summary>
        private double[] dec = new[]
        {
            -23.06, -22.57, -21.91, -21.06, -20.05, -18.88,
            -17.57, -16.13, -14.57, -12.91, -11.16, -9.34, -7.46,
            -5.54, -3.59, -1.62, 0.36, 2.33, 4.28, 6.19, 8.06,
            9.88, 11.62, 13.29, 14.87, 16.34, 17.70,
            18.94, 20.04, 21.00, 21.81, 22.47, 22.95,
            23.28, 23.43, 23.40, 23.21, 22.85, 22.32,
            21.63, 20.79, 19.80, 18.67, 17.42, 16.05, 14.57,
            13.00, 11.33, 9.6, 7.8, 5.95, 4.06, 2.13,
            0.19, -1.75, -3.69, -5.62, -7.51, -9.36,
            -11.16, -12.88, -14.53, -16.07, -17.5, -18.81,
            -19.98, -20.99, -21.85, -22.52, -23.02, -23.33,
            -23.44, -23.35, -23.06
        };

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="globeControl">当前globe控件。</param>
        public GlobeDisplayEffect(AxGlobeControl globeControl)
        {
            this.currentGlobeControl = globeControl;
            // The cast throws InvalidCastException if the display does not implement
            // IGlobeDisplayRendering, and a null control throws here, so a constructed instance
            // always has both fields set.
            this.pGlobeDisRend = (IGlobeDisplayRendering) currentGlobeControl.GlobeDisplay;
        }

        /// <summary>
        /// 使能太阳效果，太阳位置将按照百慕大时间计算。
        /// </summary>
        /// <param name="time">百慕大时间。</param>
        public void EnableSun(DateTime time)
        {
            // The time is used as given, whatever its Kind; only its date, day of year and time of
            // day enter the calculation.
            var sunPos = CalSunPosition(time); //sunPos的x分量为纬度，y为经度。

            pGlobeDisRend.IsSunEnabled = true;
            // Argument order is latitude then longitude, matching the X and Y that CalSunPosition
            // fills.
            pGlobeDisRend.SetSunPosition(sunPos.X, sunPos.Y);

            //刷新GLOBE
            currentGlobeControl.Refresh();
        }

        /// <summary>
        /// 使能太阳效果，并指定太阳的位置。
        /// </summary>
        /// <param name="latitude">纬度。</param>
        /// <param name="longitude">经度。</param>
        public void EnableSun(double latitude, double longitude)
        {
            pGlobeDisRend.IsSunEnabled = true;
            pGlobeDisRend.SetSunPosition(latitude, longitude);

            //刷新GLOBE
            currentGlobeControl.Refresh();
        }

        /// <summary>
        /// 禁用太阳效果。
        /// </summary>
        public void DisableSun()
        {
            // Only the flag is cleared, and no Refresh is called, unlike in the enable methods.
            pGlobeDisRend.IsSunEnabled = false;
        }

        /// <summary>
        /// 设置太阳位置。
        /// </summary>
        /// <param name="time">百慕大时。</param>
        public void SetSunPosition(DateTime time)
        {
            // While the sun is disabled the requested position is dropped, not stored; EnableSun
            // both switches the sun on and places it.
            if (pGlobeDisRend.IsSunEnabled)
            {
                var sunPos = CalSunPosition(time); //sunPos的x分量为纬度，y为经度。

                pGlobeDisRend.SetSunPosition(sunPos.X, sunPos.Y);

                //刷新GLOBE
                currentGlobeControl.Refresh();
            }
        }

        /// <summary>
        /// 设置太阳位置。
        /// </summary>
        /// <param name="latitude">纬度。</param>
        /// <param name="longitude">经度。</param>
        public void SetSunPosition(double latitude, double longitude)
        {
            if (pGlobeDisRend.IsSunEnabled)
            {
                pGlobeDisRend.SetSunPosition(latitude, longitude);

                //刷新GLOBE
                currentGlobeControl.Refresh();
            }
        }

        /// <summary>
        /// 获取当前的地理位置。
        /// </summary>
        /// <returns>Point类型。其中X分量表示地理位置的经度信息，Y表示纬度信息。</returns>
        public IPoint GetSunPosition()
        {
            IPoint currentSunPosition = new PointClass();
            double longtiude, latitude;

            // The interface returns latitude first; the point swaps the order so X is longitude
            // and Y latitude, the reverse of the point CalSunPosition builds.
            pGlobeDisRend.GetSunPosition(out latitude, out longtiude);

            try
            {
                currentSunPosition.X = longtiude;
                currentSunPosition.Y = latitude;

                return currentSunPosition;
            }
            catch (Exception)
            {
                // If setting a coordinate throws, the caller gets null instead of an exception.
                return null;
            }
        }

        private IPoint CalSunPosition(DateTime time)
        {
            var sunPos = new PointClass();
            double delt = 0, N = 0;

            var a = Math.Floor((14 - time.Month)/12.0);
            var y = time.Year + 4800 - a;
            var m = time.Month + 12*a - 3;

            delt = time.Day
                   + Math.Floor((153*m + 2)/5.0)
                   + 365*y
                   + Math.Floor(y/4.0)
                   - Math.Floor(y/100.0)
                   + Math.Floor(y/400.0) - 32045;

            // Day of the year as nday counts it (1 at January 1, 00:00) with the time of day as a
            // fraction. Day 366 of a leap year joins day 1, so d lies in [1, 366).
            var d = ((time.DayOfYear - 1 + time.TimeOfDay.TotalDays)%365) + 1;

            var equationOfTime = 0.0;
            var declination = 0.0;

            // j starts at 0, so d between 1 and 6 lies in the 1-6 segment. d is always below
            // nday[73] = 366, so the loop always breaks and the zero defaults are never returned.
            for (var i = 1; i < nday.Length; i++)
            {
                if (d < nday[i])
                {
                    // Linear interpolation between samples j and j+1, five days apart. Example: d
                    // = 8.5 picks i = 2 and j = 1, fraction (8.5 - 6) / 5 = 0.5, so the equation
                    // of time is -5.49 + 0.5 × (-7.6 + 5.49) = -6.545 minutes.
                    var j = i - 1;
                    equationOfTime = eqt[j] +
                                     (eqt[j + 1] - eqt[j])*
                                     (d - nday[j])/(nday[j + 1] - nday[j]);
                    // Minutes become hours so the value can be added to the hour of day N below:
                    // -6.545 minutes becomes about -0.109 hours.
                    equationOfTime = equationOfTime/60.0;

                    // The same fraction applied to the declination table: for d = 8.5 it gives
                    // -22.57 + 0.5 × 0.66 = -22.24 degrees.
                    declination = dec[j] +
                                  (dec[j + 1] - dec[j])*
                                  (d - nday[j])/(nday[j + 1] - nday[j]);

                    break;
                }
            }

            // Hour of day with its fraction; 15:30 gives 15.5.
            N = time.TimeOfDay.TotalHours;

            // The subsolar latitude equals the sun's declination, so X holds latitude and Y
            // longitude, the order SetSunPosition takes them in.
            sunPos.X = declination;
            // The sun moves 15 degrees of longitude per hour and is over longitude 0 at 12:00,
            // shifted by the equation of time. Example: N = 15 and equationOfTime = 0.1 give -46.5.
            sunPos.Y = -15.0*((N - 12) + equationOfTime);

            return sunPos;
        }
    }
}
