// Stand-in for ArcGIS Engine's map and globe controls (ESRI.ArcGIS.Controls): Windows Forms controls
// that hold a map and a globe and draw nothing.
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

namespace ESRI.ArcGIS.Controls
{
    public class AxMapControl : Control
    {
        private readonly IMap map = new MapClass();

        public IMap Map
        {
            get { return map; }
        }
    }

    public class AxGlobeControl : Control
    {
        private readonly IGlobe globe = new GlobeClass();

        public IGlobe Globe
        {
            get { return globe; }
        }

        public IGlobeDisplay GlobeDisplay
        {
            get { return globe.GlobeDisplay; }
        }
    }
}
