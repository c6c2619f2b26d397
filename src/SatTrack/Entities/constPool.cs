using System;

namespace BackgroundControl.SatTrack.Entities
{
    /// <summary>
    /// 系统常量
    /// </summary>
    public static class constPool
    {
        /// <summary>
        /// 系统文件根目录（程序所在目录），含Config\与Tle\
        /// </summary>
        public static string SysytemFileRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// 显示轨迹的时间段
        /// </summary>
        public static readonly TimeSpan TrackSpan = TimeSpan.FromHours(2);

        /// <summary>
        /// 数据库轨迹的时间段
        /// </summary>
        public static readonly TimeSpan DbTrackSpan = TimeSpan.FromHours(24);

        /// <summary>
        /// 初始细分度，每秒一个轨迹点
        /// </summary>
        public const satOrbitScale IniScale = satOrbitScale.OneSecond;

        /// <summary>
        /// 轨迹线的初始细分度
        /// </summary>
        public const satOrbitScale TrackLineIniScale = satOrbitScale.OneSecond;
    }
}
