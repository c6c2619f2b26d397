// Stand-in for ArcGIS Engine's map types and graphic tracker (ESRI.ArcGIS.Carto): elements are kept in
// memory with their geometry, symbol, visibility and position; nothing is drawn.
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer { }

    public interface IMap { }

    public interface IActiveView { }

    public interface IElement
    {
        IGeometry Geometry { get; set; }
    }

    public interface IGraphicsContainer
    {
        void DeleteElement(IElement element);
    }

    public interface ILineElement { }

    /// <summary>
    /// In ArcGIS Engine a line element also carries its line symbol; this stub keeps only the
    /// geometry.
    /// </summary>
    public class LineElementClass : ILineElement, IElement
    {
        public IGeometry Geometry { get; set; }
    }

    public class MapClass : IMap { }

    public enum esriGTElevation
    {
        esriGTElevationClampToGround
    }

    public interface IGraphicTrackerSymbol { }

    public interface IGraphicTracker
    {
        /// <summary>
        /// Only stored in this stub; in ArcGIS Engine setting it true holds back redrawing of
        /// tracked graphics until it is set false again.
        /// </summary>
        bool SuspendUpdate { get; set; }
        IGraphicTrackerSymbol CreateSymbol(ISymbol symbol2D, ISymbol symbol3D);
        int Add(IGeometry geometry, IGraphicTrackerSymbol symbol);
        void SetElevationMode(int id, esriGTElevation mode);
        void MoveTo(int id, double x, double y, double z);
        void SetVisible(int id, bool visible);
        void Remove(int id);
    }

    public class GraphicTrackerSymbolClass : IGraphicTrackerSymbol
    {
        public ISymbol Symbol2D;
        public ISymbol Symbol3D;
    }

    /// <summary>One element of a tracker.</summary>
    public class TrackerElement
    {
        public IGeometry Geometry;
        public IGraphicTrackerSymbol Symbol;
        public esriGTElevation ElevationMode;
        public bool Visible = true;
        public double X, Y, Z;
    }

    /// <summary>
    /// Hands out ids from Add, counting from 0 and never reusing one. An id it does not hold is
    /// ignored by every call.
    /// </summary>
    public class GraphicTrackerClass : IGraphicTracker
    {
        public readonly Dictionary<int, TrackerElement> Elements = new Dictionary<int, TrackerElement>();
        private int nextId;

        public bool SuspendUpdate { get; set; }

        public IGraphicTrackerSymbol CreateSymbol(ISymbol symbol2D, ISymbol symbol3D)
        {
            return new GraphicTrackerSymbolClass { Symbol2D = symbol2D, Symbol3D = symbol3D };
        }

        public int Add(IGeometry geometry, IGraphicTrackerSymbol symbol)
        {
            TrackerElement element = new TrackerElement { Geometry = geometry, Symbol = symbol };
            IPoint point = geometry as IPoint;
            if (point != null)
            {
                element.X = point.X;
                element.Y = point.Y;
                element.Z = point.Z;
            }
            Elements.Add(nextId, element);
            return nextId++;
        }

        public void SetElevationMode(int id, esriGTElevation mode)
        {
            TrackerElement element;
            if (Elements.TryGetValue(id, out element))
                element.ElevationMode = mode;
        }

        public void MoveTo(int id, double x, double y, double z)
        {
            TrackerElement element;
            if (Elements.TryGetValue(id, out element))
            {
                element.X = x;
                element.Y = y;
                element.Z = z;
            }
        }

        public void SetVisible(int id, bool visible)
        {
            TrackerElement element;
            if (Elements.TryGetValue(id, out element))
                element.Visible = visible;
        }

        public void Remove(int id)
        {
            Elements.Remove(id);
        }
    }
}
