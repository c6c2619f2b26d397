/*
 * SGP4 propagation from one TLE. The constructor copies the mean elements from Tle, then
 * Initialize computes once all coefficients and secular rates into fields. Each GetPosition call
 * turns its time into minutes since epoch and calls Propagate. Propagate writes only locals, so
 * calls are independent and can come in any order. Results are Eci position in km and velocity in
 * km/s with their UTC time. Unusable elements raise PropagationException, and a radius below one
 * Earth radius raises DecayException.
 */
using System;
using BackgroundControl.SatTrack.Algorithm.OrbitModel.Core;

namespace BackgroundControl.Algorithm.OrbitModel.Orbit
{
    /// <summary>
    /// 卫星轨道模型：SGP4近地方程（Spacetrack Report #3及其2006年修订版，WGS-72常数）。
    /// 深空轨道同样按近地方程计算，不含SDP4日月摄动项。
    /// </summary>
    public class Orbit
    {
        #region WGS-72 常数
        private const double EarthRadiusKm = 6378.135;
        private const double Mu = 398600.8;
        private const double J2 = 0.001082616;
        private const double J3 = -0.00000253881;
        private const double J4 = -0.00000165597;
        /// <summary>
        /// Ratio used by cc3, xlcof and aycof.
        /// </summary>
        private const double J3OJ2 = J3 / J2;
        private const double TwoThirds = 2.0 / 3.0;
        private const double TwoPi = 2 * Math.PI;
        /// <summary>
        /// sqrt(GM)，单位为(地球半径)^1.5/分钟
        /// </summary>
        private static readonly double Xke = 60.0 / Math.Sqrt(EarthRadiusKm * EarthRadiusKm * EarthRadiusKm / Mu);
        #endregion

        #region members
        private Tle tle;
        /// <summary>
        /// Kept in UTC; GetPosition(DateTime) converts its argument to UTC before subtracting.
        /// </summary>
        private DateTime epochUtc;

        //历元的平根数
        private double ecco, inclo, nodeo, argpo, mo, bstar, noUnkozai, ao;
        //初始化时求得的系数
        private double cosio, sinio, con41, x1mth2, x7thm1, eta, sinmao, delmo;
        private double cc1, cc4, cc5, d2, d3, d4, t2cof, t3cof, t4cof, t5cof;
        private double mdot, argpdot, nodedot, nodecf, omgcof, xmcof, xlcof, aycof;
        /// <summary>
        /// 近地点低于220千米时用简化的阻力项
        /// </summary>
        private bool isimp;
        #endregion

        /// <summary>
        /// 历元，本地时间，与DateTime.Now同一时钟
        /// </summary>
        public DateTime EpochTime
        {
            get { return epochUtc.ToLocalTime(); }
        }

        public Orbit(Tle tle)
        {
            this.tle = tle;
            epochUtc = tle.Epoch;
            ecco = tle.Eccentricity;
            inclo = tle.Inclination;
            nodeo = tle.RightAscension;
            argpo = tle.ArgPerigee;
            mo = tle.MeanAnomaly;
            bstar = tle.BStar;
            // Must run last, because Initialize reads ecco, inclo, argpo, mo and bstar.
            Initialize(tle.MeanMotion);
        }

        /// <summary>
        /// 历元后若干秒的位置与速度
        /// </summary>
        public Eci GetPosition(double seconds)
        {
            // Seconds become minutes for tsince, and the stamp is epoch plus rounded ticks: 90 s
            // gives tsince 1.5 and epoch plus 900,000,000 ticks.
            return Propagate(seconds / 60.0, epochUtc.AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond)));
        }

        /// <summary>
        /// 某一时刻的位置与速度
        /// </summary>
        public Eci GetPosition(DateTime time)
        {
            // A DateTime of unspecified kind is treated as local here; times before epoch give
            // negative minutes and propagate backward.
            DateTime utc = time.ToUniversalTime();
            return Propagate((utc - epochUtc).TotalMinutes, utc);
        }

        #region SGP4
        private void Initialize(double noKozai)
        {
            double cosio2, omeosq, rteosq, posq, rp;

            //恢复原始平运动与半长轴
            double eccsq = ecco * ecco;
            omeosq = 1.0 - eccsq;
            rteosq = Math.Sqrt(omeosq);
            cosio = Math.Cos(inclo);
            cosio2 = cosio * cosio;
            // Kepler's third law gives the semi-major axis from the Kozai mean motion; one J2
            // correction step then recovers the un-Kozai mean motion and its semi-major axis ao.
            double ak = Math.Pow(Xke / noKozai, TwoThirds);
            double d1 = 0.75 * J2 * (3.0 * cosio2 - 1.0) / (rteosq * omeosq);
            double del = d1 / (ak * ak);
            double adel = ak * (1.0 - del * del - del * (1.0 / 3.0 + 134.0 * del * del / 81.0));
            del = d1 / (adel * adel);
            noUnkozai = noKozai / (1.0 + del);
            ao = Math.Pow(Xke / noUnkozai, TwoThirds);
            sinio = Math.Sin(inclo);
            double po = ao * omeosq;
            double con42 = 1.0 - 5.0 * cosio2;
            // Works out to 3cos²i − 1.
            con41 = -con42 - cosio2 - cosio2;
            posq = po * po;
            rp = ao * (1.0 - ecco);

            //大气密度参数，近地点低于156千米时调整
            double sfour = 78.0 / EarthRadiusKm + 1.0;
            double qzms24 = Math.Pow((120.0 - 78.0) / EarthRadiusKm, 4);
            // Perigee height in km. Below 156 km the density parameter drops: a 120 km perigee
            // gives sfour 42 km, and under 98 km it is fixed at 20 km. Otherwise it stays 78 km
            // and qzms24 uses 42 km. sfour is then turned into Earth radii plus one.
            double perigee = (rp - 1.0) * EarthRadiusKm;
            isimp = rp < 220.0 / EarthRadiusKm + 1.0;
            if (perigee < 156.0)
            {
                sfour = perigee < 98.0 ? 20.0 : perigee - 78.0;
                qzms24 = Math.Pow((120.0 - sfour) / EarthRadiusKm, 4);
                sfour = sfour / EarthRadiusKm + 1.0;
            }

            double pinvsq = 1.0 / posq;
            double tsi = 1.0 / (ao - sfour);
            eta = ao * ecco * tsi;
            double etasq = eta * eta;
            double eeta = ecco * eta;
            // The absolute value keeps the 3.5 power defined.
            double psisq = Math.Abs(1.0 - etasq);
            double coef = qzms24 * Math.Pow(tsi, 4);
            double coef1 = coef / Math.Pow(psisq, 3.5);
            double cc2 = coef1 * noUnkozai * (ao * (1.0 + 1.5 * etasq + eeta * (4.0 + etasq))
                + 0.375 * J2 * tsi / psisq * con41 * (8.0 + 3.0 * etasq * (8.0 + etasq)));
            cc1 = bstar * cc2;
            // Near-circular orbits (e ≤ 1e-4) get zero here and in xmcof, avoiding division by
            // ecco or eeta.
            double cc3 = ecco > 1.0e-4 ? -2.0 * coef * tsi * J3OJ2 * noUnkozai * sinio / ecco : 0.0;
            x1mth2 = 1.0 - cosio2;
            cc4 = 2.0 * noUnkozai * coef1 * ao * omeosq * (eta * (2.0 + 0.5 * etasq) + ecco * (0.5 + 2.0 * etasq)
                - J2 * tsi / (ao * psisq) * (-3.0 * con41 * (1.0 - 2.0 * eeta + etasq * (1.5 - 0.5 * eeta))
                + 0.75 * x1mth2 * (2.0 * etasq - eeta * (1.0 + etasq)) * Math.Cos(2.0 * argpo)));
            cc5 = 2.0 * coef1 * ao * omeosq * (1.0 + 2.75 * (etasq + eeta) + eeta * etasq);

            //长期项变化率
            double cosio4 = cosio2 * cosio2;
            double temp1 = 1.5 * J2 * pinvsq * noUnkozai;
            double temp2 = 0.5 * temp1 * J2 * pinvsq;
            double temp3 = -0.46875 * J4 * pinvsq * pinvsq * noUnkozai;
            mdot = noUnkozai + 0.5 * temp1 * rteosq * con41 + 0.0625 * temp2 * rteosq * (13.0 - 78.0 * cosio2 + 137.0 * cosio4);
            argpdot = -0.5 * temp1 * con42 + 0.0625 * temp2 * (7.0 - 114.0 * cosio2 + 395.0 * cosio4)
                + temp3 * (3.0 - 36.0 * cosio2 + 49.0 * cosio4);
            double xhdot1 = -temp1 * cosio;
            nodedot = xhdot1 + (0.5 * temp2 * (4.0 - 19.0 * cosio2) + 2.0 * temp3 * (3.0 - 7.0 * cosio2)) * cosio;
            omgcof = bstar * cc3 * Math.Cos(argpo);
            xmcof = ecco > 1.0e-4 ? -TwoThirds * coef * bstar / eeta : 0.0;
            nodecf = 3.5 * omeosq * xhdot1 * cc1;
            t2cof = 1.5 * cc1;
            // Near 180° inclination 1 + cos i tends to zero, so the divisor is held at 1.5e-12.
            xlcof = -0.25 * J3OJ2 * sinio * (3.0 + 5.0 * cosio) / (Math.Abs(cosio + 1.0) > 1.5e-12 ? 1.0 + cosio : 1.5e-12);
            aycof = -0.5 * J3OJ2 * sinio;
            // Epoch values of the drag terms, so delm and the sine term in tempe are zero at
            // tsince 0.
            delmo = Math.Pow(1.0 + eta * Math.Cos(mo), 3);
            sinmao = Math.Sin(mo);
            x7thm1 = 7.0 * cosio2 - 1.0;

            // For isimp orbits d2–d4 and t3cof–t5cof stay zero and Propagate skips the terms that
            // use them.
            if (!isimp)
            {
                double cc1sq = cc1 * cc1;
                d2 = 4.0 * ao * tsi * cc1sq;
                double temp = d2 * tsi * cc1 / 3.0;
                d3 = (17.0 * ao + sfour) * temp;
                d4 = 0.5 * temp * ao * tsi * (221.0 * ao + 31.0 * sfour) * cc1;
                t3cof = d2 + 2.0 * cc1sq;
                t4cof = 0.25 * (3.0 * d3 + cc1 * (12.0 * d2 + 10.0 * cc1sq));
                t5cof = 0.2 * (3.0 * d4 + 12.0 * cc1 * d3 + 6.0 * d2 * d2 + 15.0 * cc1sq * (2.0 * d2 + cc1sq));
            }
        }

        /// <param name="tsince">历元后的分钟数</param>
        /// <param name="time">该时刻（UTC）</param>
        private Eci Propagate(double tsince, DateTime time)
        {
            //长期重力与大气阻力
            double xmdf = mo + mdot * tsince;
            double argpdf = argpo + argpdot * tsince;
            double nodedf = nodeo + nodedot * tsince;
            double argpm = argpdf;
            double mm = xmdf;
            double t2 = tsince * tsince;
            double nodem = nodedf + nodecf * t2;
            double tempa = 1.0 - cc1 * tsince;
            double tempe = bstar * cc4 * tsince;
            double templ = t2cof * t2;
            if (!isimp)
            {
                double delomg = omgcof * tsince;
                double delm = xmcof * (Math.Pow(1.0 + eta * Math.Cos(xmdf), 3) - delmo);
                mm = xmdf + delomg + delm;
                argpm = argpdf - delomg - delm;
                double t3 = t2 * tsince;
                double t4 = t3 * tsince;
                tempa = tempa - d2 * t2 - d3 * t3 - d4 * t4;
                tempe = tempe + bstar * cc5 * (Math.Sin(mm) - sinmao);
                templ = templ + t3cof * t3 + t4 * (t4cof + tsince * t5cof);
            }

            // The negated test also rejects NaN.
            if (!(noUnkozai > 0.0))
                throw new PropagationException("平运动不为正，无法计算轨道。");
            // Drag shrinks the semi-major axis by tempa², and the mean motion follows from it.
            double am = Math.Pow(Xke / noUnkozai, TwoThirds) * tempa * tempa;
            double nm = Xke / Math.Pow(am, 1.5);
            double em = ecco - tempe;
            // Eccentricity may dip slightly below zero from drag and is then clamped to 1e-6; am
            // under 0.95 Earth radii is refused.
            if (!(em < 1.0 && em >= -0.001 && am >= 0.95))
                throw new PropagationException("平根数超出范围，无法计算轨道。");
            if (em < 1.0e-6)
                em = 1.0e-6;
            mm = mm + noUnkozai * templ;
            double xlm = mm + argpm + nodem;
            // C# % keeps the sign of the dividend, so these angles can be negative; the
            // trigonometry that follows accepts that.
            nodem = nodem % TwoPi;
            argpm = argpm % TwoPi;
            xlm = xlm % TwoPi;
            mm = (xlm - argpm - nodem) % TwoPi;

            //长周期项
            double axnl = em * Math.Cos(argpm);
            double temp = 1.0 / (am * (1.0 - em * em));
            double aynl = em * Math.Sin(argpm) + temp * aycof;
            double xl = mm + argpm + nodem + temp * xlcof * axnl;

            //解开普勒方程
            double u = (xl - nodem) % TwoPi;
            double eo1 = u, sineo1 = 0, coseo1 = 0, tem5 = 9999.9;
            // Newton iteration for the eccentric anomaly, ending when the step is under 1e-12 or
            // after 10 passes. Steps are clamped to ±0.95 rad to keep high eccentricities from
            // diverging.
            for (int ktr = 1; Math.Abs(tem5) >= 1.0e-12 && ktr <= 10; ktr++)
            {
                sineo1 = Math.Sin(eo1);
                coseo1 = Math.Cos(eo1);
                tem5 = (u - aynl * coseo1 + axnl * sineo1 - eo1) / (1.0 - coseo1 * axnl - sineo1 * aynl);
                if (Math.Abs(tem5) >= 0.95)
                    tem5 = tem5 > 0.0 ? 0.95 : -0.95;
                eo1 = eo1 + tem5;
            }

            //短周期项
            double ecose = axnl * coseo1 + aynl * sineo1;
            double esine = axnl * sineo1 - aynl * coseo1;
            double el2 = axnl * axnl + aynl * aynl;
            double pl = am * (1.0 - el2);
            // Semi-latus rectum from the long-period eccentricity.
            if (pl < 0.0)
                throw new PropagationException("半通径为负，无法计算轨道。");
            double rl = am * (1.0 - ecose);
            double rdotl = Math.Sqrt(am) * esine / rl;
            double rvdotl = Math.Sqrt(pl) / rl;
            double betal = Math.Sqrt(1.0 - el2);
            temp = esine / (1.0 + betal);
            double sinu = am / rl * (sineo1 - aynl - axnl * temp);
            double cosu = am / rl * (coseo1 - axnl + aynl * temp);
            double su = Math.Atan2(sinu, cosu);
            double sin2u = (cosu + cosu) * sinu;
            double cos2u = 1.0 - 2.0 * sinu * sinu;
            temp = 1.0 / pl;
            double temp1 = 0.5 * J2 * temp;
            double temp2 = temp1 * temp;

            // Short-period J2 corrections to radius, argument of latitude, node, inclination and
            // the two velocity components.
            double mrt = rl * (1.0 - 1.5 * temp2 * betal * con41) + 0.5 * temp1 * x1mth2 * cos2u;
            su = su - 0.25 * temp2 * x7thm1 * sin2u;
            double xnode = nodem + 1.5 * temp2 * cosio * sin2u;
            double xinc = inclo + 1.5 * temp2 * cosio * sinio * cos2u;
            double mvt = rdotl - nm * temp1 * x1mth2 * sin2u / Xke;
            double rvdot = rvdotl + nm * temp1 * (x1mth2 * cos2u + 1.5 * con41) / Xke;
            // Radius is in Earth radii, so below 1 the satellite is inside the Earth.
            if (mrt < 1.0)
                throw new DecayException(time, tle.Name);

            //方向矢量
            double sinsu = Math.Sin(su), cossu = Math.Cos(su);
            double snod = Math.Sin(xnode), cnod = Math.Cos(xnode);
            double sini = Math.Sin(xinc), cosi = Math.Cos(xinc);
            // u is the unit vector to the satellite and v the in-plane unit vector perpendicular
            // to it, both from node, inclination and argument of latitude.
            double xmx = -snod * cosi;
            double xmy = cnod * cosi;
            double ux = xmx * sinsu + cnod * cossu;
            double uy = xmy * sinsu + snod * cossu;
            double uz = sini * sinsu;
            double vx = xmx * cossu - cnod * sinsu;
            double vy = xmy * cossu - snod * sinsu;
            double vz = sini * cossu;

            // Converts Earth radii per minute to km/s, about 7.905.
            double vkmpersec = EarthRadiusKm * Xke / 60.0;
            return new Eci(
                new Vector(mrt * ux * EarthRadiusKm, mrt * uy * EarthRadiusKm, mrt * uz * EarthRadiusKm),
                new Vector((mvt * ux + rvdot * vx) * vkmpersec, (mvt * uy + rvdot * vy) * vkmpersec, (mvt * uz + rvdot * vz) * vkmpersec),
                time);
        }
        #endregion
    }
}
