/*
 * Reads TLE lines by fixed columns in the constructor and keeps the results in internal readonly
 * fields that Orbit reads. Angles become radians and mean motion becomes radians per minute.
 * Numbers parse with the invariant culture, so a period is the decimal point on any locale. A line
 * too short throws from Substring, and an unreadable field throws FormatException.
 */
using System;
using System.Globalization;

namespace BackgroundControl.SatTrack.Algorithm.OrbitModel.Core
{
    /// <summary>
    /// 两行轨道根数（TLE），名称行可以为空。
    /// </summary>
    public class Tle
    {
        #region members
        private string line1;
        private string line2;

        /// <summary>
        /// 卫星名称
        /// </summary>
        internal readonly string Name;
        /// <summary>
        /// 历元（UTC）
        /// </summary>
        internal readonly DateTime Epoch;
        /// <summary>
        /// B*拖曳项（1/地球半径）
        /// </summary>
        internal readonly double BStar;
        /// <summary>
        /// 倾角、升交点赤经、近地点幅角、平近点角（弧度）
        /// </summary>
        internal readonly double Inclination, RightAscension, ArgPerigee, MeanAnomaly;
        /// <summary>
        /// 偏心率
        /// </summary>
        internal readonly double Eccentricity;
        /// <summary>
        /// 平运动（弧度/分钟）
        /// </summary>
        internal readonly double MeanMotion;
        #endregion

        #region properties
        public string Line1
        {
            get { return line1; }
        }

        public string Line2
        {
            get { return line2; }
        }
        #endregion

        /// <summary>
        /// 按固定列读取轨道根数。
        /// </summary>
        public Tle(string name, string line1, string line2)
        {
            Name = name;
            this.line1 = line1;
            this.line2 = line2;

            //两位年份：57-99为19xx年，00-56为20xx年
            int year = Int32.Parse(line1.Substring(18, 2));
            year += year < 57 ? 2000 : 1900;
            double day = Parse(line1.Substring(20, 12));
            // Day 1.0 is 1 January 00:00 UTC, hence day − 1: day 32.25 gives 1 February 06:00.
            Epoch = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks((long)Math.Round((day - 1) * TimeSpan.TicksPerDay));
            BStar = ParseExponent(line1.Substring(53, 8));

            double deg = Math.PI / 180.0;
            Inclination = Parse(line2.Substring(8, 8)) * deg;
            RightAscension = Parse(line2.Substring(17, 8)) * deg;
            //小数点省略
            Eccentricity = Parse("0." + line2.Substring(26, 7).Trim());
            ArgPerigee = Parse(line2.Substring(34, 8)) * deg;
            MeanAnomaly = Parse(line2.Substring(43, 8)) * deg;
            //圈/天 转 弧度/分钟
            MeanMotion = Parse(line2.Substring(52, 11)) * 2 * Math.PI / 1440.0;
        }

        private static double Parse(string text)
        {
            return Double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 读取省略小数点的指数字段，如" 28098-4"为0.28098e-4。
        /// </summary>
        private static double ParseExponent(string field)
        {
            string text = field.Trim();
            // The last two characters carry a signed exponent, such as "-4".
            int exponent = Int32.Parse(text.Substring(text.Length - 2), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
            string mantissa = text.Substring(0, text.Length - 2);
            // The mantissa sign is applied separately, so " -12345-3" gives −0.12345e-3.
            double sign = mantissa.StartsWith("-") ? -1 : 1;
            return sign * Parse("0." + mantissa.TrimStart('-', '+')) * Math.Pow(10, exponent);
        }
    }
}
