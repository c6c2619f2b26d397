// Stand-in for ArcGIS Engine's geometry types (ESRI.ArcGIS.Geometry): plain values in memory.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometry { }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
        double M { get; set; }
        void PutCoords(double x, double y);
    }

    public class PointClass : IPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double M { get; set; }

        public void PutCoords(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public interface IPointCollection
    {
        void AddPoint(IPoint point, ref object before, ref object after);
    }

    /// <summary>A line as its points in order; points are always appended.</summary>
    public class PolylineClass : IPointCollection, IGeometry
    {
        public readonly List<IPoint> Points = new List<IPoint>();

        public void AddPoint(IPoint point, ref object before, ref object after)
        {
            Points.Add(point);
        }
    }
}
