/*
 * Places satellites on a map control and a globe control and moves their markers as simulated time
 * advances. Adding a satellite, from the database or from UI input, wraps it in a satDisplayModel
 * and creates a map point, a globe point and a globe track line, storing each element id under the
 * SatID; DeleteSat uses those ids to remove them. InitializeInterval must run before
 * UpdatePosition, because it creates the per-satellite countdowns that UpdatePosition decrements
 * on each timer tick. The class also splits downloaded TLE text into per-satellite files and
 * forwards save and delete requests to DatabaseManager.
 */
using System;
using System.Collections.Generic;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Analyst3D;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.GlobeCore;


using BackgroundControl.TimeManagement;
using BackgroundControl.DataBase;
using BackgroundControl.SatTrack.Entities;
using BackgroundControl.DataCache;
using System.Net;
using System.IO;
using System.Collections;

namespace BackgroundControl.SatTrack
{
    public class SatelliteManager:IUpdatePosition<satellite>
    {
        #region 成员变量
        /// <summary>
        /// 系统开始时间
        /// </summary>
        private DateTime systemStartTime;

        /// <summary>
        /// 系统当前时间
        /// </summary>
        private DateTime systemCurrentTime;

        /// <summary>
        /// 卫星点元素ComRef集合
        /// string：卫星Num|true:Map;false:Globe，
        /// int：元素Int值
        /// </summary>
        private Dictionary<string, int> mapSatPointList;

        /// <summary>
        /// 轨迹线元素ComRef集合
        /// string：卫星Num|true:Map;false:Globe，
        /// int：元素Int值
        /// </summary>
        private Dictionary<string, int> mapTrackerLineList;

        /// <summary>
        /// Globe卫星点元素ComRef集合
        /// string：卫星Num
        /// int：元素Int值
        /// </summary>
        private Dictionary<string, int> globeSatPointList;

        /// <summary>
        /// Globe轨迹线元素ComRef集合
        /// string：卫星Num
        /// int：元素Int值
        /// </summary>
        private Dictionary<string, int> globeTrackerLineList;

        private DatabaseManager databaseManager;
        /// <summary>
        /// Per-satellite countdown keyed by SatID, counted in the same units as UpdatePosition's
        /// timerInterval; only satellites that are InfluencedByTime get an entry.
        /// </summary>
        private Dictionary<string, long> updateInterval;
        #region GraphicTracker及图层

        /// <summary>
        /// 存放卫星点的Tracker
        /// </summary>
        private IGraphicTracker mapSatTracker;

        /// <summary>
        /// mapcontrol
        /// </summary>
        private AxMapControl mapControl;

        /// <summary>
        /// mapcontrol的图层
        /// </summary>
        private IMap mapTrackerLineLayer;

        /// <summary>
        /// 轨迹线所对应的图层
        /// </summary>
        private IGraphicsContainer mapTrackLineContainer;

        /// <summary>
        /// mapActiveView
        /// </summary>
        private IActiveView mapActiveView;

        /// <summary>
        /// globe上存放卫星的tracker
        /// </summary>
        private IGraphicTracker globeSatTracker;

        /// <summary>
        /// globe控件
        /// </summary>
        private AxGlobeControl globeControl;

        /// <summary>
        /// globeTrackline layer
        /// </summary>
        private IGlobeGraphicsLayer globeTrackLineLayer;

        /// <summary>
        /// globe轨迹线的图层
        /// </summary>
        private IGraphicsContainer globeTrackLineContainer;
        #endregion
        #endregion
        #region 构造函数

        public SatelliteManager(AxMapControl mapControl, AxGlobeControl globeControl, DatabaseManager dataBaseManager)
        {
            systemStartTime = DateTime.Now;

            mapSatPointList = new Dictionary<string, int>();
            mapTrackerLineList = new Dictionary<string, int>();
            globeSatPointList = new Dictionary<string, int>();
            globeTrackerLineList = new Dictionary<string, int>();

            databaseManager = dataBaseManager;

            this.mapControl = mapControl;
            mapSatTracker = new GraphicTrackerClass();
            mapTrackerLineLayer = this.mapControl.Map;

            // The map itself serves as both graphics container and active view; an as-cast gives
            // null if the map lacks the interface.
            mapTrackLineContainer = this.mapControl.Map as IGraphicsContainer;
            mapActiveView = this.mapControl.Map as IActiveView;

            this.globeControl = globeControl;
            
            globeSatTracker = new GraphicTrackerClass();
            globeTrackLineLayer = new GlobeGraphicsLayerClass();

            IGlobe globe = this.globeControl.Globe;
            IScene myScene = globe.GlobeDisplay.Scene;
            // A new floating graphics layer is added to the globe and made the scene's active
            // graphics layer; it holds the track lines, and its IGraphicsContainer view is used to
            // delete them.
            ILayer pNewGlobeLayer = new GlobeGraphicsLayerClass();
            globe.AddLayerType(pNewGlobeLayer, esriGlobeLayerType.esriGlobeLayerTypeFloating, false);
            myScene.ActiveGraphicsLayer = pNewGlobeLayer;
            this.globeTrackLineLayer = pNewGlobeLayer as IGlobeGraphicsLayer;

            globeTrackLineContainer = this.globeTrackLineLayer as IGraphicsContainer;
        }
        #endregion
        #region 方法
        /// <summary>
        /// Treats each line of the "All" .upd file as a download URL. The downloaded text is split
        /// into three-line blocks (name, line 1, line 2), and each block is written to
        /// Tle\&lt;name&gt;.tle, overwriting any file of that name. Blank lines are skipped; a failed
        /// download is skipped too, the later URLs are still read, and the method returns false. A
        /// trailing block of fewer than three lines is skipped. A file error throws out of the method.
        /// </summary>
        public static bool UpdateTleOnline()
        {
            bool result = true;
            string updateFileRoot_All = constPool.SysytemFileRoot + "\\Config\\www.celestrak.com - All.upd";
            string updateFileRoot_Other= constPool.SysytemFileRoot + "\\Config\\www.celestrak.com - Common.upd";
            string updateFileRoot_science = constPool.SysytemFileRoot + "\\Config\\www.celestrak.com - Common.upd";
            string updateFileRoot_stations = constPool.SysytemFileRoot + "\\Config\\www.celestrak.com - Common.upd";
            string updateFileRoot_stoff = constPool.SysytemFileRoot + "\\Config\\www.stoff.pl.upd";

            string[] sr_all=null, sr_Other=null, sr_science=null, sr_stations=null, sr_stoff=null;//记录“.upd”各行输出
            // Each list is read only if its file exists; a missing All list leaves sr_all null, so
            // nothing is downloaded and the method returns true.
            if (File.Exists(updateFileRoot_All)) sr_all = File.ReadAllLines(updateFileRoot_All);
            if (File.Exists(updateFileRoot_Other)) sr_Other = File.ReadAllLines(updateFileRoot_Other);
            if (File.Exists(updateFileRoot_science)) sr_science = File.ReadAllLines(updateFileRoot_science);
            if (File.Exists(updateFileRoot_stations)) sr_stations = File.ReadAllLines(updateFileRoot_stations);
            if (File.Exists(updateFileRoot_stoff)) sr_stoff = File.ReadAllLines(updateFileRoot_stoff);
            // One WebClient is reused for every URL and disposed after the loop.
            System.Net.WebClient MyWebClient = new System.Net.WebClient();
            string tleFolder = constPool.SysytemFileRoot + "\\Tle\\";
            if (sr_all != null)
            {
                for (int i = 0, len_i = sr_all.Length; i < len_i; i++)
                {
                    string tleUrl = sr_all[i];
                    if (tleUrl.Trim() == "")
                        continue;
                    // Each download goes to a temporary file named from the URL's last segment
                    // plus "Temp.tle", so a URL ending in stations.txt gives stationsTemp.tle; it
                    // is deleted after splitting.
                    string tempRoot = constPool.SysytemFileRoot + "\\Tle\\" + Path.GetFileNameWithoutExtension(tleUrl) + "Temp.tle";
                    try
                    {
                        MyWebClient.DownloadFile(tleUrl, tempRoot);
                    }
                    catch (WebException)
                    {
                        // Only WebException is caught here, so any other download error propagates
                        // out of the method.
                        result = false;
                        continue;
                    }
                    string[] sr_temp = File.ReadAllLines(tempRoot);
                    for (int j = 0, len_j = sr_temp.Length; j + 2 < len_j; j = j + 3)
                    {
                        string name = sr_temp[j];
                        // An empty name line skips its whole block without realigning, so the
                        // grouping stays fixed in threes from the start of the file.
                        if (name != "")
                        {
                            // A name such as "SL-16 R/B" holds a separator; it becomes '_' in the
                            // file name, as in Workflow.UpdateTleOnline.
                            foreach (char invalid in Path.GetInvalidFileNameChars())
                                name = name.Replace(invalid, '_');
                            string writeRot = constPool.SysytemFileRoot + "\\Tle\\" + name + ".tle";
                            // Names come from downloaded text; a block whose file would lie outside
                            // the Tle folder is skipped rather than written.
                            if (!IsInsideFolder(tleFolder, writeRot))
                                continue;
                            // The file keeps the original name line; only the file name uses the
                            // sanitized form.
                            string[] tleStr = { sr_temp[j], sr_temp[j + 1], sr_temp[j + 2] };
                            File.WriteAllLines(writeRot, tleStr);
                        }
                    }
                    File.Delete(tempRoot);
                }
            }
            MyWebClient.Dispose();
            return result;
        }
        private static bool IsInsideFolder(string folder, string path)
        {
            // The folder is normalized to end in exactly one separator, so a sibling folder such
            // as Tle2 cannot pass the prefix test against Tle; GetFullPath resolves relative
            // segments first and the comparison ignores case.
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// 从数据库中查询卫星，用于uiManager
        /// </summary>
        /// <param name="satID"></param>
        /// <returns></returns>
        public satellite AddSatFromDB(string satID)
        {
            try
            {
                // Any failure, whether a database miss or the ArgumentException for a satellite
                // already on screen, ends in the null return below.
                satellite sat = databaseManager.GetSatellite(satID);
                InitilizeSatOnMapGlobe(sat);

                // The caller receives a new satDisplayModel wrapping sat, a different object from
                // the model used to create the graphics.
                return (new satDisplayModel(sat, null, null, true));
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 从UI读取数据
        /// </summary>
        /// <param name="info"></param>
        /// <param name="orbit"></param>
        public satellite AddSatFromUI(satInfo info,satOrbit orbit)
        {
            try
            {
                DateTime curTime = DateTime.Now;
                // The cached window runs from now for constPool.TrackSpan; the database window
                // also starts now but spans constPool.DbTrackSpan.
                DateTime endTime = curTime + constPool.TrackSpan;
                //初始化轨迹线的DB时间
                DateTime dbStartTime = curTime;
                DateTime dbEndTime = dbStartTime + constPool.DbTrackSpan;

                //根据算法计算对应时间范围内的卫星轨迹
                Hashtable ht = orbit.GetTrackCollection(curTime,endTime);

                // Tables for every scale are computed before the track is built. The track starts
                // with ReadFromDB false, so its positions come from the orbit until that flag is
                // set.
                satTrack track = new satTrack(info.SatID, ht, dbStartTime, dbEndTime, curTime, endTime, orbit);
                satellite sat = new satellite(info, track, orbit);
                
                // Drawing happens before the model is returned, so an ID that is already displayed
                // makes this method return null.
                InitilizeSatOnMapGlobe(sat);
                return (new satDisplayModel(sat, null, null, true));
            }
            catch(Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 将卫星保存到数据库，由UI命令触发
        /// </summary>
        /// <param name="info"></param>
        /// <param name="orbit"></param>
        public void AddSatIntoDB(satInfo info, satOrbit orbit)
        {          
            try
            {
                // This overload also draws the satellite; if AddSatFromUI fails it returns null,
                // and that null is what reaches ImportSatellite.
                satellite sat = AddSatFromUI(info,orbit);
                databaseManager.ImportSatellite(sat);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 将卫星保存到数据库，由UI命令触发
        /// </summary>
        /// <param name="info"></param>
        /// <param name="orbit"></param>
        public void AddSatIntoDB(satInfo info, satOrbit orbit,satTrack track)
        {
            try
            {
                
                // Unlike the two-argument overload, nothing is drawn and the given track is stored
                // as passed.
                satellite sat = new satellite(info,track,orbit);
                databaseManager.ImportSatellite(sat);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 将卫星保存到数据库，由UI命令触发
        /// </summary>
        /// <param name="sat"></param>
        public void AddSatIntoDB(satellite sat)
        {

            try
            {
                databaseManager.ImportSatellite(sat);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 根据ID删除数据库中相应条目
        /// </summary>
        /// <param name="satID"></param>
        public void DeleteSatFromDB(string satID)
        {
            try
            {
                databaseManager.DeleteSat(satID);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 将map和globe的卫星删掉
        /// </summary>
        /// <param name="satID"></param>
        public void DeleteSat(string satID)
        {
            // Each of the four lists is checked separately, so an ID present in only some of them
            // is removed where found and ignored elsewhere.
            try
            {
                //记录删除卫星在mapSatPointList的位置
                if (mapSatPointList.ContainsKey(satID))
                {
                    mapSatTracker.Remove(mapSatPointList[satID]);
                    mapSatPointList.Remove(satID);
                }

                //记录删除卫星在mapTrackerLineList的位置
                if (mapTrackerLineList.ContainsKey(satID))
                {
                    mapSatTracker.Remove(mapTrackerLineList[satID]);
                    mapTrackerLineList.Remove(satID);
                }
                
                //记录删除卫星在globeSatPointList的位置
                if (globeSatPointList.ContainsKey(satID))
                {
                    globeSatTracker.Remove(globeSatPointList[satID]);
                    globeSatPointList.Remove(satID);
                }
                
                //记录删除卫星在globeTrackerLineList的位置
                if (globeTrackerLineList.ContainsKey(satID))
                {
                    // The globe line is located by its element name, which InitilizeSatOnMapGlobe
                    // set to the SatID, not by the id stored in the dictionary.
                    int globeTrackLineIndex = 0;
                    IElement trackLineElement = null;
                        globeTrackLineLayer.FindElement(
                            satID, out trackLineElement, out globeTrackLineIndex);

                        globeTrackLineContainer.DeleteElement(trackLineElement);
                    globeTrackerLineList.Remove(satID);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// 将卫星轨迹线与卫星在map及globe上进行初始化
        /// </summary>
        /// <param name="sat"></param>
        private void InitilizeSatOnMapGlobe(satellite sat)
        {
            // 已显示的卫星在添加任何图元之前即被拒绝，不留下无主的图元
            if (mapSatPointList.ContainsKey(sat.Info.SatID))
                throw new ArgumentException("ID为" + sat.Info.SatID + "的卫星已经显示");
            #region 声明
            // The symbols start as null; the tracker symbols below are built from the model's
            // MapCharMarSymbol and GlobeCharMarSymbol.
            ICharacterMarkerSymbol mapCharMarSymbol = null;
            //带水平线的图标，用于mapcontrol中显示
            ICharacterMarker3DSymbol globeCharMarSymbol = null;
            //带竖直线的图标，用于globe中显示
            satDisplayModel satModel = new satDisplayModel(sat, mapCharMarSymbol, globeCharMarSymbol, true);
            // CurTime is set to now before MapSatPoint and GlobeSatPoint are first read.
            satModel.CurTime = DateTime.Now;
            // The map tracker symbol gets only the 2D marker and the globe tracker symbol only the
            // 3D one.
            IGraphicTrackerSymbol markerTrackerSymbol = mapSatTracker.CreateSymbol(satModel.MapCharMarSymbol as ISymbol, null);
            IGraphicTrackerSymbol point3DTrackerSymbol = globeSatTracker.CreateSymbol(null, satModel.GlobeCharMarSymbol as ISymbol);
            // Tracker updates are suspended while the points are added and placed, and released at
            // the end of the method.
            mapSatTracker.SuspendUpdate = true;
            globeSatTracker.SuspendUpdate = true;
            #endregion

            #region Map

            // The tracker returns an id for the new graphic, stored under the SatID so that
            // MoveTo, SetVisible and Remove can address it later.
            int currentMapPointId = mapSatTracker.Add(satModel.MapSatPoint, markerTrackerSymbol);        
            mapSatTracker.SetElevationMode(currentMapPointId, esriGTElevation.esriGTElevationClampToGround);            
            mapSatTracker.MoveTo(currentMapPointId, satModel.MapSatPoint.X,
              satModel.MapSatPoint.Y, satModel.MapSatPoint.Z);
            mapSatPointList.Add(satModel.Info.SatID, currentMapPointId);
            
            int currentMapTrackLineId = 0;

            #endregion
            #region Globe
            
            int currentGlobePointId=globeSatTracker.Add(satModel.GlobeSatPoint, point3DTrackerSymbol);
            globeSatTracker.SetElevationMode(currentGlobePointId, esriGTElevation.esriGTElevationClampToGround);            
            globeSatTracker.MoveTo(currentGlobePointId, satModel.GlobeSatPoint.X,
              satModel.GlobeSatPoint.Y, satModel.GlobeSatPoint.Z);
            globeSatPointList.Add(satModel.Info.SatID, currentGlobePointId);

            IGlobeGraphicsElementProperties elementProperties = new GlobeGraphicsElementPropertiesClass();
            // The track line is draped with a Z offset equal to the satellite point's Z.
            elementProperties.DrapeElement = true;
            elementProperties.DrapeZOffset = satModel.GlobeSatPoint.Z;
            int currentGlobeTrackLineId;
            globeTrackLineLayer.AddElement(satModel.TrackLine, elementProperties, out currentGlobeTrackLineId);
            // Naming the element with the SatID is what lets DeleteSat find it through
            // FindElement.
            globeTrackLineLayer.PutElementName(satModel.TrackLine, satModel.Info.SatID);
            globeTrackerLineList.Add(satModel.Info.SatID, currentGlobeTrackLineId);

            #endregion
            #region 属性设置
            // Each element is made visible only when the model's matching flag is set; otherwise
            // SetVisible is not called for it.
            if (satModel.isMapPointVisible)
            {
                mapSatTracker.SetVisible(currentMapPointId, true);
            }
            if (satModel.isMapTrackLineVisible)
            {
                mapSatTracker.SetVisible(currentMapTrackLineId, true);
            }
            if (satModel.isGlobePointVisible)
            { 
                globeSatTracker.SetVisible(currentGlobePointId, true);
            }
            if (satModel.isGlobeTracklineVisible)
            {
                globeTrackLineLayer.PutIsElementVisible(currentGlobeTrackLineId, true);
            }
            #endregion
            mapSatTracker.SuspendUpdate = false;
            globeSatTracker.SuspendUpdate = false;


        }
        /// <summary>
        /// 初始化每个卫星的时间间隔
        /// </summary>
        /// <param name="satCollection"></param>
        public void InitializeInterval(DataCollection<satellite> satCollection)
        {
            // The dictionary is rebuilt on every call, so all countdowns restart. Each item must
            // be a satDisplayModel, or the null cast makes the property read throw.
            updateInterval = new Dictionary<string, long>();
            foreach (satellite sat in satCollection.Items)
            {
                satDisplayModel satModel = sat as satDisplayModel;
                if (satModel.InfluencedByTime)
                {
                    // Each countdown starts at the model's full UpdateInterval; satellites that
                    // are not InfluencedByTime get no entry and UpdatePosition skips them while
                    // the flag stays false.
                    updateInterval.Add(satModel.Info.SatID, satModel.UpdateInterval);
                }
            }
        }
        /// <summary>
        /// 卫星实体类之间传位置的桥梁
        /// </summary>
        /// <param name="time">当前时间</param>
        /// <param name="timerInterval">卫星系统时间与屏幕系统时间间隔的倍数</param>
        public void UpdatePosition(DataCollection<satellite> satCollection, System.DateTime time, int timerInterval)
        {
            // id holds the satellite being processed, so the message thrown below names the one
            // that failed.
            string id="";
            try
            {
                foreach (satellite sat in satCollection.Items)
                {
                    mapSatTracker.SuspendUpdate = false;
                    globeSatTracker.SuspendUpdate = false;
                    satDisplayModel satModel = sat as satDisplayModel;
                    id = satModel.Info.SatID;
                    if (satModel.InfluencedByTime)
                    {
                        // Math.Abs keeps counters falling when time runs backward and
                        // timerInterval is negative. With UpdateInterval 1000 and timerInterval
                        // 3000 the counter goes 1000 - 3000 = -2000, the satellite moves, then
                        // -2000 + 1000 = -1000, so the next tick moves it again.
                        updateInterval[id] -= Math.Abs(timerInterval);

                        if (updateInterval[id] <= 0)
                        {                          
                            #region 对于globe
                            // The model's time is set before its points are read, and both
                            // trackers are moved through the ids stored at display time.
                            satModel.CurTime = time;
                            IPoint point = satModel.GlobeSatPoint;
                            globeSatTracker.MoveTo(globeSatPointList[id], point.X, point.Y, point.Z);
                            point = satModel.MapSatPoint;
                            mapSatTracker.MoveTo(mapSatPointList[id], point.X, point.Y, point.Z);
                            #endregion
                            // Adding the interval back instead of resetting the counter carries
                            // the overshoot into the next count.
                            updateInterval[id] += satModel.UpdateInterval;
                        }
                    }
                }

                mapSatTracker.SuspendUpdate = true;
                globeSatTracker.SuspendUpdate = true;

                // Only the globe control is refreshed explicitly here.
                globeControl.Refresh();
            }
            catch
            {
                // Any failure, including a missing counter or tracker id for a satellite added
                // after InitializeInterval, becomes a plain Exception naming that ID, without the
                // original exception attached.
                throw new Exception("ID为" + id + "的卫星更新位置失败");
            }

        }
        #endregion
    }
}
