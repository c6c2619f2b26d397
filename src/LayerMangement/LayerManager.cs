namespace BackgroundControl.LayerMangement
{
    /// <summary>
    /// 图层管理类
    /// </summary>
    public class LayerManager
    {
    }
}
