namespace BackgroundControl.SatTrack.Entities
{
    /// <summary>
    /// 卫星类型
    /// </summary>
    public enum satEnum
    {
        /// <summary>
        /// 未分类
        /// </summary>
        Unclassified = 0,

        /// <summary>
        /// 空间站
        /// </summary>
        SpaceStation,

        /// <summary>
        /// 太空垃圾
        /// </summary>
        Debris,

        /// <summary>
        /// 气象卫星
        /// </summary>
        Weather,

        /// <summary>
        /// 遥感卫星
        /// </summary>
        EarthResources,

        /// <summary>
        /// 通信卫星
        /// </summary>
        Communications,

        /// <summary>
        /// 导航卫星
        /// </summary>
        Navigation,

        /// <summary>
        /// 科学卫星
        /// </summary>
        Science,

        /// <summary>
        /// 其他
        /// </summary>
        Others
    };
    /// <summary>
    /// 卫星模型类别
    /// </summary>
    public enum satModelType {
        /// <summary>
        /// 二维
        /// </summary>
        twoDimeision = 1,

        /// <summary>
        /// 三维
        /// </summary>
        threeDimesion = 2
    };
    /// <summary>
    /// 轨道类型，每个值为轨迹的细分时间间隔
    /// </summary>
    public enum satOrbitScale
    {
        /// <summary>
        /// Each value is the sampling step in seconds, used as the divisor for row indices.
        /// Declaration order is the order GetTrackCollection builds the tables. Changing a value
        /// changes which row a stored time maps to.
        /// </summary>
        OneSecond = 1,
        FiveSecond = 5,
        TenSecond=10,
        ThirtySecond=30,
        OneMinute=60,
        TwoMinute=120
    }
}
