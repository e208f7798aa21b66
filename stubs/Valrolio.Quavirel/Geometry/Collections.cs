// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Point3dCollection and Point2dCollection.
using System.Collections;
using System.Collections.Generic;

namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// An ordered list of points in space.
    /// </summary>
    public class Point3dCollection : IEnumerable
    {
        private readonly List<Point3d> _items = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            _items.AddRange(points);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public Point3d this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(Point3d p)
        {
            _items.Add(p);
            return _items.Count - 1;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>
    /// An ordered list of points in the plane.
    /// </summary>
    public class Point2dCollection
    {
        private readonly List<Point2d> _items = new List<Point2d>();

        public Point2dCollection()
        {
        }

        internal int Count
        {
            get { return _items.Count; }
        }

        internal Point2d this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(Point2d p)
        {
            _items.Add(p);
            return _items.Count - 1;
        }
    }
}
