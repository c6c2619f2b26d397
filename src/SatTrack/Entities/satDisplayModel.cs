/*
 * Holds the display state of one satellite for both a 2D map and a 3D globe: element IDs,
 * visibility flags, marker symbols, the current position point and a track line element. Setting
 * CurTime asks the inherited Track for a position and stores it as the point for both views.
 * Setting TracklineScale rebuilds the track line from Track's precomputed positions for that scale
 * and derives the update interval from the scale. The constructor copies the base satellite,
 * builds the track for constPool.TrackLineIniScale and creates red character marker symbols for
 * any symbol passed as null.
 */
#region Using directives

using ESRI.ArcGIS.Analyst3D;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using stdole;
using BackgroundControl.TimeManagement;
using System;

#endregion

namespace BackgroundControl.SatTrack.Entities
{
    /// <summary>
    /// 可显示卫星的类。
    /// </summary>
    class satDisplayModel : satellite, IUpdateInterval
    {
        
        #region members

        /// <summary>
        /// Map卫星图元ID
        /// </summary>
        public int mapPointId;
        /// <summary>
        /// Map轨迹图元ID
        /// </summary>
        public int mapTrackLineId;
        /// <summary>
        /// Globe卫星图元ID
        /// </summary>
        public int globePointId;
        /// <summary>
        /// Globe轨迹图元ID
        /// </summary>
        public int globeTrackLineId;

        #region isVisible
        /// <summary>
        /// 是否将卫星显示在Map图层
        /// </summary>
        public bool isMapPointVisible;
        /// <summary>
        /// 是否将轨迹显示在Map图层
        /// </summary>
        public bool isMapTrackLineVisible;
        /// <summary>
        ///  是否将卫星显示在Globe图层
        /// </summary>
        public bool isGlobePointVisible;
        /// <summary>
        /// 是否将轨迹显示在Globe图层
        /// </summary>
        public bool isGlobeTracklineVisible;
        #endregion
        /// <summary>
        /// Map中卫星图标位置
        /// </summary>
        private IPoint mapSatPoint ;
        /// <summary>
        /// Globe中卫星图片位置
        /// </summary>
        private IPoint globeSatPoint ;
        /// <summary>
        /// 当前时间
        /// </summary>
        private DateTime curTime;
        /// <summary>
        /// 轨迹尺度
        /// </summary>
        private satOrbitScale tracklineScale;

        /// <summary>
        /// 轨迹元素
        /// </summary>
        private IElement trackLine;

        /// <summary>
        /// 2D卫星符号
        /// </summary>
        private ICharacterMarkerSymbol mapCharMarSymbol;
        /// <summary>
        /// 3D卫星符号
        /// </summary>
        private ICharacterMarker3DSymbol globeCharMarSymbol;

        /// <summary>
        /// 更新周期
        /// </summary>
        private long updateInterval;

        /// <summary>
        /// Stored from the constructor's optional argument, which defaults to true, and exposed
        /// through InfluencedByTime.
        /// </summary>
        private bool influencedByTime;
        #endregion

        #region properties
        /// <summary>
        /// 2D卫星符号
        /// </summary>
        public ICharacterMarkerSymbol MapCharMarSymbol
        {
            get { return mapCharMarSymbol; }
            set { mapCharMarSymbol = value; }
        }

        /// <summary>
        /// 3D卫星符号
        /// </summary>
        public ICharacterMarker3DSymbol GlobeCharMarSymbol
        {
            get { return globeCharMarSymbol; }
            set { globeCharMarSymbol = value; }
        }

        /// <summary>
        /// 卫星模型的当前时间
        /// </summary>
        public DateTime CurTime
        {
            set
            {
                curTime = value;
                // Track.GetPosition returns at least three values: two plane coordinates followed
                // by the height, which goes into M.
                double[] position = Track.GetPosition(curTime);
                IPoint point = new PointClass();
                point.PutCoords(position[0],position[1]);
                point.M = position[2]; //M值代表高度
                // Both views get the same point object, so a change made through MapSatPoint is
                // also seen through GlobeSatPoint.
                mapSatPoint =point;
                globeSatPoint =point;
            }
        }
        /// <summary>
        /// Track线元素
        /// </summary>
        public IElement TrackLine
        {
            get { return trackLine; }
        }
        /// <summary>
        /// Map点Position
        /// </summary>
        public IPoint MapSatPoint
        {
            get { return mapSatPoint; }
        }
        /// <summary>
        /// Globe点Position
        /// </summary>
        public IPoint GlobeSatPoint
        {
            get { return globeSatPoint; }
        }
        /// <summary>
        /// Track线尺度
        /// </summary>
        public satOrbitScale TracklineScale
        {
            get { return tracklineScale; }
            set 
            {
                tracklineScale = value;
                // The interval is the scale's enum value times 1000; a value of 10 gives 10000. It
                // is updated before the line is rebuilt.
                updateInterval = (int)tracklineScale * 1000;
                // Replaces the TrackLine reference with a new element; the element ID fields are
                // not touched.
                BuildTrackLine(tracklineScale);
            }
        }
        /// <summary>
        /// 时间更新周期
        /// </summary>
        public long UpdateInterval
        {
            get { return updateInterval; }
        }

        public bool InfluencedByTime
        {
            get { return influencedByTime; }
            set { influencedByTime = value; }
        }
        #endregion

        #region constructor

        public satDisplayModel(satellite sat, ICharacterMarkerSymbol mapCharMarSymbol,
            ICharacterMarker3DSymbol globeCharMarSymbol, bool influencedByTime = true)
            : base(sat)
        {
            isMapPointVisible = true;
            isMapTrackLineVisible = true;
            isGlobePointVisible = true;
            isGlobeTracklineVisible = true;
            // Same derivation as in the TracklineScale setter, applied to the initial scale.
            updateInterval = (int)constPool.TrackLineIniScale * 1000;
            this.influencedByTime = influencedByTime;
            // This also sets tracklineScale, since BuildTrackLine stores the scale it is given.
            BuildTrackLine(constPool.TrackLineIniScale);
            
            //构建卫星符号
            IColor color;
            IFontDisp mapFont;
            
            //红色
            color = new RgbColorClass()
            {
                Red = 255,
                Green = 0,
                Blue = 0
            };

            // One font and one color object are shared by both default symbols.
            mapFont = new StdFontClass() as IFontDisp;

            //初始化地图卫星符号
            if (mapCharMarSymbol == null)
            {
                // Defaults are chosen per symbol: passing null for only one of the two symbols
                // keeps the other as given.
                this.mapCharMarSymbol = new CharacterMarkerSymbolClass() 
                {
                    Font = mapFont,
                    Color = color,
                    Size = 100,
                    CharacterIndex = 50
                };
            }
            else
                this.mapCharMarSymbol = mapCharMarSymbol;

            //初始化场景卫星符号
            if (globeCharMarSymbol == null)
            {
                this.globeCharMarSymbol = new CharacterMarker3DSymbolClass() 
                {
                    Font = mapFont,
                    Color = color,
                    Size = 100,
                    CharacterIndex = 50
                };
            }
            else
                this.globeCharMarSymbol = globeCharMarSymbol;
        }
        #endregion

        #region methods

        /// <summary>
        /// 根据Tracklinescale绘制这颗卫星的轨迹线
        /// </summary>
        private void BuildTrackLine(satOrbitScale tracklineScale)
        {
            IPointCollection points = new PolylineClass(); 
            this.tracklineScale = tracklineScale;
            // Positions are looked up with the scale's enum name as the key. The entry must be a
            // two-dimensional double array with one row per point: x, y, then height in column 2.
            Double[,] trackPosition = (Double[,])Track.TrackCollection[tracklineScale.ToString()];
            int n = trackPosition.GetLength(0);


            // With zero rows the polyline stays empty.
            for (int i = 0; i < n; ++i)
            {
                IPoint point = new PointClass();
                point.PutCoords(trackPosition[i, 0], trackPosition[i, 1]);
                point.M = trackPosition[i, 2]; //为track线保存高度，供globe展示(sgp4算法)
                // Type.Missing for both before and after makes AddPoint append, so the points keep
                // the row order of the table.
                object before = Type.Missing;
                object after = Type.Missing;
                points.AddPoint(point, ref before, ref after);
            }

            // The element gets only its geometry here; this method sets no line symbol.
            ILineElement lineElement = new LineElementClass();
            trackLine = lineElement as IElement;
            trackLine.Geometry = points as IGeometry;
        }

        #endregion
    }
}
