/*
 * Holds two lazily created keyed collections, one of satellites and one of map layers, so every
 * reader of a property gets the same instance; TimeManager reads SatelliteCollection on each Start
 * and each timer tick.
 */
using BackgroundControl.SatTrack.Entities;
using ESRI.ArcGIS.Carto;
using BackgroundControl.DataCache;


namespace BackgroundControl.DataCache
{
    public class DataCache
    {
        private DataCollection<satellite> satCollection;

        /// <summary>
        /// 轨道卫星集合
        /// </summary>
        public DataCollection<satellite> SatelliteCollection {
            get {
                // Both getters create their collection on first read, so neither returns null and
                // repeated reads return the same object.
                if (satCollection == null) {
                    satCollection = new DataCollection<satellite>();
                    return satCollection;//返回空对象，供客户代码检测当前数据是否已经被初始化
                }
                else return satCollection;
            }
        }

        private DataCollection<ILayer> layerCollection;

        /// <summary>
        /// 图层集合
        /// </summary>
        public DataCollection<ILayer> LayerCollection {
            get {
                if (layerCollection == null) {
                    layerCollection = new DataCollection<ILayer>();
                }
                return layerCollection;
            }
        }
    }
}
