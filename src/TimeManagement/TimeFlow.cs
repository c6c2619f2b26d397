using System;
using BackgroundControl.DataCache;
using ESRI.ArcGIS.Geometry;

using BackgroundControl.SatTrack;
using BackgroundControl.SatTrack.Entities;

namespace BackgroundControl.TimeManagement
{
    #region 接口
    /// <summary>
    /// 时间影响接口
    /// </summary>
    public interface IUpdateInterval
    {
        /// <summary>
        /// 是否受到时间影响
        /// </summary>
        bool InfluencedByTime { get; set; }
        /// <summary>
        /// 更新的时间间隔
        /// </summary>
        long UpdateInterval { get; }
    }
    /// <summary>
    /// 位置更新接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IUpdatePosition<T>
    {
        /// <summary>
        /// timerInterval is the signed step: timer interval in ms × speed × direction, so it is
        /// negative when running backward. Speed values multiply real time; OneHour (3600) makes
        /// one real second cover one hour.
        /// </summary>
        void UpdatePosition(DataCollection<T> itemCollection, DateTime time, int timerInterval);
        /// <summary>
        /// Must run before UpdatePosition, which relies on the countdowns built here.
        /// </summary>
        void InitializeInterval(DataCollection<T> itemCollection);
    }
    #endregion


    /// <summary>
    /// 时间流动的方向
    /// </summary>
    public enum TimeFlowDirection
    {
        /// <summary>
        /// 向前
        /// </summary>
        Forward = 1,

        /// <summary>
        /// 向后
        /// </summary>
        Backward = -1
    }
    /// <summary>
    /// 定时器流动的速度
    /// </summary>
    public enum TimeFlowSpeed
    {
        /// <summary>
        /// 正常速度，定时器速度与时间速度一致
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 一分钟，即一分钟计时器走完
        /// </summary>
        OneMinutes = 60,
        /// <summary>
        /// 十五分钟，即十五分钟计时器走完
        /// </summary>
        FifteenMinutes = 900,
        /// <summary>
        /// 三十，即三十分钟计时器走完
        /// </summary>
        ThirtyMinutes = 1800,
        /// <summary>
        /// 一小时，即一小时计时器走完
        /// </summary>
        OneHour = 3600
    }
}
