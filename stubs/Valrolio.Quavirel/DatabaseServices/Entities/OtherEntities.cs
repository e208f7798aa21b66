// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the other entities of a drawing database: DBPoint, Wipeout,
// dimensions, multilines with their styles, and paper-space viewports.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>A point entity.</summary>
    public class DBPoint : Entity
    {
        private Point3d _position;

        public DBPoint() { }

        public DBPoint(Point3d position)
        {
            _position = position;
        }

        public Point3d Position
        {
            get { return _position; }
            set
            {
                AssertWriteEnabled();
                _position = value;
            }
        }

        internal override IEnumerable<Piece> Pieces()
        {
            yield return new SegPiece(_position, _position);
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            _position = transform.Apply(_position);
        }
    }

    /// <summary>A wipeout: a polygon that hides what lies behind it.</summary>
    public class Wipeout : Entity
    {
        private List<Point3d> _boundary = new List<Point3d>();

        public Wipeout() { }

        /// <summary>Sets the boundary from points in the plane of the normal.</summary>
        public void SetFrom(Point2dCollection points, Vector3d normal)
        {
            AssertWriteEnabled();
            _boundary = new List<Point3d>();
            if (points == null)
                return;
            for (int i = 0; i < points.Count; i++)
                _boundary.Add(Geo.ToWorld(normal, points[i].X, points[i].Y, 0));
        }

        internal override IEnumerable<Piece> Pieces()
        {
            for (int i = 0; i + 1 < _boundary.Count; i++)
                yield return new SegPiece(_boundary[i], _boundary[i + 1]);
            if (_boundary.Count == 1)
                yield return new SegPiece(_boundary[0], _boundary[0]);
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            for (int i = 0; i < _boundary.Count; i++)
                _boundary[i] = transform.Apply(_boundary[i]);
        }
    }

    /// <summary>Base of the dimensions.</summary>
    public abstract class Dimension : Entity
    {
        private ObjectId _dimensionStyle;
        private string _dimensionText = string.Empty;
        private double _dimscale = 1.0;
        private double _dimtxt = 2.5;

        protected Dimension() { }

        internal ObjectId DimensionStyle
        {
            get { return _dimensionStyle; }
            set { _dimensionStyle = value; }
        }

        internal string DimensionText
        {
            get { return _dimensionText; }
            set { _dimensionText = value ?? string.Empty; }
        }

        public double Dimscale
        {
            get { return _dimscale; }
            set
            {
                AssertWriteEnabled();
                _dimscale = value;
            }
        }

        public double Dimtxt
        {
            get { return _dimtxt; }
            set
            {
                AssertWriteEnabled();
                _dimtxt = value;
            }
        }
    }

    /// <summary>A linear dimension measured along a given angle.</summary>
    public class RotatedDimension : Dimension
    {
        private double _rotation;
        private Point3d _xLine1Point;
        private Point3d _xLine2Point;
        private Point3d _dimLinePoint;

        private RotatedDimension() { }

        public RotatedDimension(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimensionLinePoint, string dimensionText, ObjectId dimensionStyle)
        {
            _rotation = rotation;
            _xLine1Point = line1Point;
            _xLine2Point = line2Point;
            _dimLinePoint = dimensionLinePoint;
            DimensionText = dimensionText;
            DimensionStyle = dimensionStyle;
        }

        /// <summary>Extension lines from the measured points to the dimension line, and the dimension line.</summary>
        internal override IEnumerable<Piece> Pieces()
        {
            var dir = new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0);
            Point3d a = Project(_xLine1Point, dir), b = Project(_xLine2Point, dir);
            yield return new SegPiece(_xLine1Point, a);
            yield return new SegPiece(_xLine2Point, b);
            yield return new SegPiece(a, b);
        }

        private Point3d Project(Point3d p, Vector3d dir) => _dimLinePoint + dir * (p - _dimLinePoint).DotProduct(dir);

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            var dir = transform.Apply(new Vector3d(Math.Cos(_rotation), Math.Sin(_rotation), 0));
            _xLine1Point = transform.Apply(_xLine1Point);
            _xLine2Point = transform.Apply(_xLine2Point);
            _dimLinePoint = transform.Apply(_dimLinePoint);
            _rotation = Math.Atan2(dir.Y, dir.X);
        }
    }

    /// <summary>Where the vertices of a multiline lie relative to its elements.</summary>
    public enum MlineJustification
    {
        Top = 0,
        Zero = 1,
        Bottom = 2,
    }

    /// <summary>A multiline: parallel lines along a row of vertices, drawn by a multiline style.</summary>
    public class Mline : Entity
    {
        private List<Point3d> _vertices = new List<Point3d>();
        private MlineJustification _justification = MlineJustification.Zero;
        private double _scale = 1.0;
        private ObjectId _style;

        public Mline() { }

        public MlineJustification Justification
        {
            get { return _justification; }
            set
            {
                AssertWriteEnabled();
                _justification = value;
            }
        }

        public double Scale
        {
            get { return _scale; }
            set
            {
                AssertWriteEnabled();
                _scale = value;
            }
        }

        public ObjectId Style
        {
            get { return _style; }
            set
            {
                AssertWriteEnabled();
                _style = value;
            }
        }

        public int NumberOfVertices => _vertices.Count;

        public void AppendSegment(Point3d newVertex)
        {
            AssertWriteEnabled();
            _vertices.Add(newVertex);
        }

        /// <summary>Removes the last vertex (the point passed is where it was).</summary>
        public void RemoveLastSegment(Point3d lastVertex)
        {
            AssertWriteEnabled();
            if (_vertices.Count > 0)
                _vertices.RemoveAt(_vertices.Count - 1);
        }

        /// <summary>Offsets of the style's elements (the style's lines), shifted for the justification and scaled.</summary>
        private List<double> Offsets()
        {
            var offsets = new List<double>();
            var style = Record<MlineStyle>(_style);
            if (style != null)
                foreach (var e in style.Elements.Items)
                    offsets.Add(e.Offset);
            if (offsets.Count == 0)
            {
                offsets.Add(0.5);
                offsets.Add(-0.5);
            }
            double max = double.MinValue, min = double.MaxValue;
            foreach (var o in offsets)
            {
                max = Math.Max(max, o);
                min = Math.Min(min, o);
            }
            double shift = _justification == MlineJustification.Top ? -max : _justification == MlineJustification.Bottom ? -min : 0;
            for (int i = 0; i < offsets.Count; i++)
                offsets[i] = (offsets[i] + shift) * _scale;
            return offsets;
        }

        internal override IEnumerable<Piece> Pieces()
        {
            if (_vertices.Count == 1)
            {
                yield return new SegPiece(_vertices[0], _vertices[0]);
                yield break;
            }
            var offsets = Offsets();
            for (int i = 0; i + 1 < _vertices.Count; i++)
            {
                Vector3d d = _vertices[i + 1] - _vertices[i];
                if (d.IsZeroLength())
                    continue;
                // Left of the direction is the positive side.
                Vector3d left = Geo.Cross(Vector3d.ZAxis, d).GetNormal();
                foreach (var o in offsets)
                    yield return new SegPiece(_vertices[i] + left * o, _vertices[i + 1] + left * o);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            for (int i = 0; i < _vertices.Count; i++)
                _vertices[i] = transform.Apply(_vertices[i]);
        }
    }

    /// <summary>One line of a multiline style: its offset from the centre, colour and linetype.</summary>
    public sealed class MlineStyleElement
    {
        private double _offset;
        private Color _color;
        private ObjectId _linetype;

        public MlineStyleElement(double offset, Color color, ObjectId linetype)
        {
            _offset = offset;
            _color = color;
            _linetype = linetype;
        }

        internal double Offset => _offset;
    }

    /// <summary>The lines of a multiline style.</summary>
    public sealed class MlineStyleElementCollection
    {
        private List<MlineStyleElement> _items = new List<MlineStyleElement>();

        internal MlineStyleElementCollection() { }

        internal List<MlineStyleElement> Items => _items;

        /// <summary>Adds an element (kept in order of decreasing offset) and returns its index.</summary>
        public int Add(MlineStyleElement value, bool checkOffset)
        {
            int i = 0;
            while (i < _items.Count && _items[i].Offset >= value.Offset)
                i++;
            _items.Insert(i, value);
            return i;
        }
    }

    /// <summary>A multiline style (kept in the database's multiline style dictionary).</summary>
    public class MlineStyle : DBObject
    {
        private string _name = string.Empty;
        private MlineStyleElementCollection _elements = new MlineStyleElementCollection();
        private double _startAngle = Math.PI / 2;
        private double _endAngle = Math.PI / 2;
        private bool _startSquareCap;
        private bool _endSquareCap;
        private bool _filled;
        private Color _fillColor = new Color();

        public MlineStyle() { }

        public string Name
        {
            get { return _name; }
            set
            {
                AssertWriteEnabled();
                _name = value ?? string.Empty;
            }
        }

        public MlineStyleElementCollection Elements => _elements;

        public double StartAngle
        {
            get { return _startAngle; }
            set
            {
                AssertWriteEnabled();
                _startAngle = value;
            }
        }

        public double EndAngle
        {
            get { return _endAngle; }
            set
            {
                AssertWriteEnabled();
                _endAngle = value;
            }
        }

        public bool StartSquareCap
        {
            get { return _startSquareCap; }
            set
            {
                AssertWriteEnabled();
                _startSquareCap = value;
            }
        }

        public bool EndSquareCap
        {
            get { return _endSquareCap; }
            set
            {
                AssertWriteEnabled();
                _endSquareCap = value;
            }
        }

        public bool Filled
        {
            get { return _filled; }
            set
            {
                AssertWriteEnabled();
                _filled = value;
            }
        }

        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                AssertWriteEnabled();
                _fillColor = value ?? new Color();
            }
        }
    }

    /// <summary>A paper-space viewport entity.</summary>
    public class Viewport : Entity
    {
        public Viewport() { }
    }
}
