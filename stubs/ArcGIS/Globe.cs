// Stand-in for ArcGIS Engine's globe (ESRI.ArcGIS.GlobeCore): the globe keeps its layers, its graphics
// layers keep named elements, and the globe display keeps the rendering values it is given.
using System.Collections.Generic;
using ESRI.ArcGIS.Analyst3D;
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.GlobeCore
{
    public enum esriGlobeLayerType
    {
        esriGlobeLayerTypeFloating
    }

    public interface IGlobe
    {
        IGlobeDisplay GlobeDisplay { get; }
        void AddLayerType(ILayer layer, esriGlobeLayerType layerType, bool autoAdjust);
    }

    public interface IGlobeDisplay
    {
        IScene Scene { get; }
        void GetBackgroundColor(out float red, out float green, out float blue);
        void SetBackgroundColor(float red, float green, float blue);
    }

    public interface IGlobeDisplayRendering
    {
        bool IsSunEnabled { get; set; }
        float AmbientLight { get; set; }
        int SunContrast { get; set; }
        void SetSunPosition(double first, double second);
        void GetSunPosition(out double first, out double second);
        void GetSunColor(out float red, out float green, out float blue);
        void SetSunColor(float red, float green, float blue);
        void GetLowBackgroundColor(out float red, out float green, out float blue);
        void SetLowBackgroundColor(float red, float green, float blue);
        void GetBackgroundTransitionDistances(out float low, out float high);
        void SetBackgroundTransitionDistances(float low, float high);
    }

    public class GlobeClass : IGlobe, IScene
    {
        public readonly List<ILayer> Layers = new List<ILayer>();
        private readonly GlobeDisplayClass globeDisplay;

        public GlobeClass()
        {
            globeDisplay = new GlobeDisplayClass(this);
        }

        public IGlobeDisplay GlobeDisplay
        {
            get { return globeDisplay; }
        }

        public ILayer ActiveGraphicsLayer { get; set; }

        /// <summary>
        /// This stub ignores layerType and autoAdjust and only appends the layer, while ArcGIS
        /// Engine uses the type to place the layer on the globe.
        /// </summary>
        public void AddLayerType(ILayer layer, esriGlobeLayerType layerType, bool autoAdjust)
        {
            Layers.Add(layer);
        }
    }

    /// <summary>Positions and distances come back in the order they were set.</summary>
    public class GlobeDisplayClass : IGlobeDisplay, IGlobeDisplayRendering
    {
        private readonly IScene scene;
        private readonly float[] background = new float[3], lowBackground = new float[3], sunColor = new float[3];
        private double sunFirst, sunSecond;
        private float lowDistance, highDistance;

        public GlobeDisplayClass(IScene scene)
        {
            this.scene = scene;
        }

        public IScene Scene
        {
            get { return scene; }
        }

        public bool IsSunEnabled { get; set; }
        public float AmbientLight { get; set; }
        public int SunContrast { get; set; }

        public void SetSunPosition(double first, double second)
        {
            sunFirst = first;
            sunSecond = second;
        }

        public void GetSunPosition(out double first, out double second)
        {
            first = sunFirst;
            second = sunSecond;
        }

        public void GetBackgroundColor(out float red, out float green, out float blue)
        {
            Get(background, out red, out green, out blue);
        }

        public void SetBackgroundColor(float red, float green, float blue)
        {
            Set(background, red, green, blue);
        }

        public void GetSunColor(out float red, out float green, out float blue)
        {
            Get(sunColor, out red, out green, out blue);
        }

        public void SetSunColor(float red, float green, float blue)
        {
            Set(sunColor, red, green, blue);
        }

        public void GetLowBackgroundColor(out float red, out float green, out float blue)
        {
            Get(lowBackground, out red, out green, out blue);
        }

        public void SetLowBackgroundColor(float red, float green, float blue)
        {
            Set(lowBackground, red, green, blue);
        }

        public void GetBackgroundTransitionDistances(out float low, out float high)
        {
            low = lowDistance;
            high = highDistance;
        }

        public void SetBackgroundTransitionDistances(float low, float high)
        {
            lowDistance = low;
            highDistance = high;
        }

        private static void Get(float[] color, out float red, out float green, out float blue)
        {
            red = color[0];
            green = color[1];
            blue = color[2];
        }

        private static void Set(float[] color, float red, float green, float blue)
        {
            color[0] = red;
            color[1] = green;
            color[2] = blue;
        }
    }

    public interface IGlobeGraphicsElementProperties
    {
        bool DrapeElement { get; set; }
        double DrapeZOffset { get; set; }
    }

    public class GlobeGraphicsElementPropertiesClass : IGlobeGraphicsElementProperties
    {
        public bool DrapeElement { get; set; }
        public double DrapeZOffset { get; set; }
    }

    public interface IGlobeGraphicsLayer
    {
        void AddElement(IElement element, IGlobeGraphicsElementProperties properties, out int elementIndex);
        void PutElementName(IElement element, string name);
        void FindElement(string name, out IElement element, out int elementIndex);
        void PutIsElementVisible(int elementIndex, bool visible);
    }

    /// <summary>One element of a globe graphics layer.</summary>
    public class GlobeElement
    {
        public IElement Element;
        public IGlobeGraphicsElementProperties Properties;
        public string Name;
        /// <summary>
        /// Starts false, so an added element counts as hidden until PutIsElementVisible sets it,
        /// whereas ArcGIS Engine shows an element once it is added.
        /// </summary>
        public bool Visible;
    }

    /// <summary>
    /// Elements get indexes from 0 on, never reused. FindElement of an unknown name gives null and
    /// -1; deleting null or an unknown element does nothing.
    /// </summary>
    public class GlobeGraphicsLayerClass : IGlobeGraphicsLayer, IGraphicsContainer, ILayer
    {
        public readonly Dictionary<int, GlobeElement> Elements = new Dictionary<int, GlobeElement>();
        private int nextIndex;

        public void AddElement(IElement element, IGlobeGraphicsElementProperties properties, out int elementIndex)
        {
            elementIndex = nextIndex++;
            Elements.Add(elementIndex, new GlobeElement { Element = element, Properties = properties });
        }

        public void PutElementName(IElement element, string name)
        {
            foreach (GlobeElement item in Elements.Values)
                if (item.Element == element)
                    item.Name = name;
        }

        public void FindElement(string name, out IElement element, out int elementIndex)
        {
            foreach (KeyValuePair<int, GlobeElement> item in Elements)
                if (item.Value.Name == name)
                {
                    element = item.Value.Element;
                    elementIndex = item.Key;
                    return;
                }
            element = null;
            elementIndex = -1;
        }

        public void PutIsElementVisible(int elementIndex, bool visible)
        {
            GlobeElement item;
            if (Elements.TryGetValue(elementIndex, out item))
                item.Visible = visible;
        }

        public void DeleteElement(IElement element)
        {
            foreach (KeyValuePair<int, GlobeElement> item in Elements)
                if (item.Value.Element == element)
                {
                    Elements.Remove(item.Key);
                    return;
                }
        }
    }
}
