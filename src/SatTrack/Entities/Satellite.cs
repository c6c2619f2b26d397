/*
 * Models a satellite as descriptive data, an orbit built from two-line elements, and a track that
 * answers position queries. satOrbit turns a TLE into an Orbit and samples it into one table per
 * satOrbitScale, keyed by the scale's enum name. satTrack keeps such a set of tables and uses the
 * one for its current scale, or propagates the orbit directly, depending on ReadFromDB. When a
 * table lookup passes the cached end time, satTrack asks its satOrbit for the next window of the
 * same length.
 */
using System;
using System.IO;
using System.Collections;


using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Analyst3D;
using System.Data;

using BackgroundControl.SatTrack.Algorithm.OrbitModel.Core;
using BackgroundControl.Algorithm.OrbitModel.Orbit;
using BackgroundControl.TimeManagement;
namespace BackgroundControl.SatTrack.Entities
{
    #region 数据类
    public class satInfo
    {
        private string satID;
        private string name;
        private double weight;
        private string nation;
        private DateTime lanuchTime;
        private DateTime initilizeTime;
        private satEnum type;
        public string SatID
        {
            get { return satID; }
            set
            {
                satID = value;
            }
        }
        public string Name {
            get { return name; }
            set
            {
                name = value;
                
            }
        }
        public double Weight {
            get { return weight; }
            set
            {
                weight = value;
            }
        }
        public String Nation {
            get { return nation; }
            set
            {
                nation = value;
            }
        }
        public DateTime LanuchTime {
            get { return lanuchTime; }
            set
            {
                lanuchTime = value;
            }
        }
        public DateTime InitilizeTime {
            get { return initilizeTime; }
            set
            {
                initilizeTime = value;
            }
        }
        public satEnum Type {
            get { return type; }
            set
            {
                type = value;
            }
        }



        public satInfo(string SatID, string name,
            double weight, string nation, DateTime lanuchTime,DateTime initilizeTime, satEnum satType) {
            this.SatID = SatID;
            this.name = name;
            this.weight = weight;
            this.nation = nation;
            this.lanuchTime = lanuchTime;
            this.initilizeTime = initilizeTime;
            type = satType;
        }
    }
    /// <summary>
    /// 卫星类，由基本信息、轨迹与轨道组成
    /// </summary>
    public class satellite
    {
        private satInfo info;
        private satTrack track;
        private satOrbit orbit;

        public satInfo Info
        {
            get { return info; }
        }
        public satTrack Track
        {
            get { return track; }
        }
        public satOrbit Orbit
        {
            get { return orbit; }
        }

        public satellite(satInfo info, satTrack track, satOrbit orbit)
        {
            this.info = info;
            this.track = track;
            this.orbit = orbit;
        }
        /// <summary>
        /// 复制构造，与原卫星共用信息、轨迹与轨道
        /// </summary>
        public satellite(satellite sat)
            : this(sat.Info, sat.Track, sat.Orbit)
        {
        }
    }
    public class satOrbit
    {
        /// <summary>
        /// Public fields: tle is the element set, orbit the propagator built from it, and tlePath
        /// stays empty unless the file constructor was used.
        /// </summary>
        public Tle tle;
        public Orbit orbit;
        public string tlePath;

        public satOrbit(Tle tle)
        {
            this.tle = tle;
            orbit = new Orbit(tle);
            tlePath = "";
        }
        public satOrbit(string tle1, string tle2, string tle3)
        {
            tle = new Tle(tle1, tle2, tle3);
            orbit = new Orbit(tle);
            tlePath = "";
        }
        public satOrbit(string tlePath)
        {
            string[] lineList = File.ReadAllLines(tlePath);
            
            // Only the first two lines of the file are used, passed as the second and third Tle
            // arguments with no name; a file with fewer than two lines throws
            // IndexOutOfRangeException.
            tle = new Tle(null, lineList[0], lineList[1]);
            orbit = new Orbit(tle);
            this.tlePath = tlePath;
        }
        /// <summary>
        /// 获取某一时间段的轨迹序列
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public Hashtable GetTrackCollection(DateTime startTime, DateTime endTime)
        {
            // Names and values come from the same enum in declaration order, so index itor pairs a
            // scale name with its step in seconds.
            string[] scaleNameList = Enum.GetNames(typeof(satOrbitScale));
            Hashtable ht = new Hashtable();
            Array scaleList = Enum.GetValues(typeof(satOrbitScale));
            // The row count is the window length in whole seconds and is the same for every scale,
            // so coarser scales reach further past endTime.
            int trackLong = (int)(endTime - startTime).TotalSeconds;
            
            for (int itor=0; itor < scaleNameList.Length; itor++)
            {//不同的scale

                //初始化卫星轨道细分scale为s时的轨迹数据
                int l_s = (int)(startTime - orbit.EpochTime).TotalSeconds / (int)scaleList.GetValue(itor);
                // Columns 0 to 2 hold longitude, latitude and altitude, 3 to 5 the Eci position
                // and 6 to 8 the Eci velocity.
                double[,] track = new double[trackLong, 9];

                for(int i = 0; i<trackLong; i++)
                {//不同的轨迹点

                    Eci point = orbit.GetPosition((double)(i + l_s) * (int)scaleList.GetValue(itor));
                    CoordGeo geoPoint = point.ToGeo();
                    track[i, 0] = geoPoint.Longitude;
                    track[i, 1] = geoPoint.Latitude;
                    track[i, 2] = geoPoint.Altitude;
                    track[i, 3] = point.Position.X;
                    track[i, 4] = point.Position.Y;
                    track[i, 5] = point.Position.Z;
                    track[i, 6] = point.Velocity.X;
                    track[i, 7] = point.Velocity.Y;
                    track[i, 8] = point.Velocity.Z;
                }
                // The key is the enum name, such as "TenSecond", which is exactly what satTrack
                // looks up with curScale.ToString().
                ht[scaleNameList[itor]] = track;
            }
            return ht;
        }
    }
    public class satTrack
    {
        private string satID;
        /// <summary>
        /// Row count of curTrack, refreshed every time curTrack is replaced.
        /// </summary>
        private int numCurTrackPoint;
        /// <summary>
        /// 获取当前位置，注意顺序
        /// [经+纬+高层]
        /// </summary>
        public double[] curPosition;
        /// <summary>
        /// 当前精度轨迹数组
        /// </summary>
        private double[,] curTrack;
        private string[] allScale;
        private bool isUpdate;
        private bool isValidity;
        private bool readFromDB;
        /// <summary>
        /// Tables from satOrbit.GetTrackCollection, keyed by satOrbitScale names; UpdateSatTrack
        /// replaces the whole set.
        /// </summary>
        private Hashtable trackCollection;
        /// <summary>
        /// Length of the cached window, fixed in the constructor; each UpdateSatTrack advances the
        /// window by this amount.
        /// </summary>
        private System.TimeSpan trackSpan;
        private System.TimeSpan dBTrackspan;
        private satOrbitScale curScale;

        private DateTime startTime;
        private DateTime endTime;
        private DateTime dBstartTime;
        private DateTime dBendTime;

        private satOrbit orbit;
        public bool IsUpdate {
            get {
                return isUpdate;
            }
            set{
                isUpdate = value;
            }
        }
        public bool IsValidity
        {
            get { return isValidity; }
            set
            {
                isValidity = value;
            }
        }
        public bool ReadFromDB {
            get {
                return readFromDB; 
            }
            set {
                readFromDB = value;
            }
        }

        public Hashtable TrackCollection {
            get {
                return trackCollection;
            }
            set {
                trackCollection = value;
            }
        }
        public satOrbitScale CurScale {
            get { return curScale; }
            set {
                curScale = value;
                // Without ReadFromDB only the scale is stored and curTrack keeps the old table;
                // with it, a missing key gives a null table and GetLength throws
                // NullReferenceException.
                if (readFromDB)
                {
                    curTrack = (double[,])trackCollection[CurScale.ToString()];
                    numCurTrackPoint = curTrack.GetLength(0);
                }
            }
        }
        public string[] AllScale
        {
            get { return allScale; }
            set
            {
                allScale = value;
            }
        }
        public DateTime StartTime {
            get {
                return startTime;
            }
            set {
                startTime = value;
            }
        }

        public DateTime EndTime {
            get {
                return endTime;
            }
            set {
                endTime = value;
            }
        }
        public DateTime DBstartTime
        {
            get
            {
                return dBstartTime;
            }
            set
            {
                dBstartTime = value;
            }
        }

        public DateTime DBendTime
        {
            get
            {
                return dBendTime;
            }
            set
            {
                dBendTime = value;
            }
        }


        public satTrack(string satID, Hashtable trackCollection,
            DateTime dBStartTime, DateTime dBEndTime, DateTime startTime, 
            DateTime endTime, satOrbit orbit)
        {
            this.satID = satID;
            this.trackCollection = trackCollection;
            isUpdate = false;
            IsValidity = true;


            // New tracks start in model mode, so GetPosition propagates the orbit directly until
            // ReadFromDB is set.
            ReadFromDB = false;
            // The first table is chosen by constPool.IniScale, so the passed trackCollection must
            // already hold that scale's name as a key.
            curScale = constPool.IniScale;
            curTrack = (double[,])trackCollection[curScale.ToString()];
            numCurTrackPoint = curTrack.GetLength(0);
            allScale = Enum.GetNames(typeof(satOrbitScale));
            this.startTime = startTime;
            this.endTime = endTime;
            dBstartTime = dBStartTime;
            dBendTime = dBEndTime;
            // This window length is reused by UpdateSatTrack for every later window.
            trackSpan = this.endTime - this.startTime;
            dBTrackspan = dBendTime - this.endTime;
            this.orbit = orbit;
        }
        /// <summary>
        /// 时间点数据
        /// </summary>
        /// <param name="curTime"></param>
        /// <returns></returns>
        public double[] GetPosition(DateTime curTime)
        {
            // A new array is allocated on each call, so arrays returned earlier are not
            // overwritten; curPosition always refers to the latest one.
            curPosition = new double[3];
            if (readFromDB)
            {//从数据库中读取数据
                // At most one window shift is made per call. The row is whole seconds since
                // startTime divided by the scale step, so 125 s at TenSecond reads row 12.
                if (curTime > endTime)
                {//超出了缓存的数据范围
                    UpdateSatTrack();
                }
                //读取数据在轨迹点的位置
                //在加载数据库地址的时候已经调整了相应的细分度
                int locationInTrack = (int)(curTime - startTime).TotalSeconds / (int)curScale;

                //与初始化的Position一一对应
                curPosition[0] =  curTrack[locationInTrack, 0];
                curPosition[1] = curTrack[locationInTrack, 1];
                curPosition[2] = curTrack[locationInTrack, 2];
            }
            else
            {//直接由轨道模型计算
                // Model mode ignores the scale and the cached window, propagating for curTime
                // itself and converting to geodetic coordinates.
                Eci eci = orbit.orbit.GetPosition(curTime);
                CoordGeo geoPoint = eci.ToGeo();
                curPosition[0] = geoPoint.Longitude;
                curPosition[1] = geoPoint.Latitude;
                curPosition[2] = geoPoint.Altitude;
            }
            return curPosition;
        }

        /// <summary>
        /// 缓存的轨迹向后移动一个时间段：由轨道重算各细分度的轨迹
        /// </summary>
        private void UpdateSatTrack()
        {
            // startTime must take the old endTime before endTime moves, so consecutive windows
            // join with no gap: a window from t to t+600 s becomes t+600 s to t+1200 s.
            startTime = endTime;
            endTime = startTime + trackSpan;
            trackCollection = orbit.GetTrackCollection(startTime, endTime);
            // The new table is taken at the current scale and its row count refreshed so that
            // later indexing matches it.
            curTrack = (double[,])trackCollection[curScale.ToString()];
            numCurTrackPoint = curTrack.GetLength(0);
        }
    }
	#endregion 
}
