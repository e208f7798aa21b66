// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): texts of a drawing database: DBText (one line) and MText
// (paragraph text), their justification enums, and the approximate text measures used for alignment and extents.
using System;
using System.Collections.Generic;
using System.Text;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Where a text is anchored: the point the alignment point (or MText location) stands for.</summary>
    public enum AttachmentPoint
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9,
        BaseLeft = 10,
        BaseCenter = 11,
        BaseRight = 12,
        BaseAlign = 13,
        BottomAlign = 14,
        MiddleAlign = 15,
        TopAlign = 16,
        BaseFit = 17,
        BottomFit = 18,
        MiddleFit = 19,
        TopFit = 20,
        BaseMid = 21,
        BottomMid = 22,
        MiddleMid = 23,
        TopMid = 24,
    }

    /// <summary>Horizontal justification of a one-line text.</summary>
    public enum TextHorizontalMode
    {
        TextLeft = 0,
        TextCenter = 1,
        TextRight = 2,
        TextAlign = 3,
        TextMid = 4,
        TextFit = 5,
    }

    /// <summary>Vertical justification of a one-line text.</summary>
    public enum TextVerticalMode
    {
        TextBase = 0,
        TextBottom = 1,
        TextVerticalMid = 2,
        TextTop = 3,
    }

    /// <summary>Approximate text measures: the stand-in has no fonts.</summary>
    internal static class TextMeasure
    {
        /// <summary>Width of a line of text: 0.6 of the height for narrow characters, 1.0 for wide (CJK) ones.</summary>
        public static double Width(string text, double height, double widthFactor)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            double w = 0;
            foreach (char c in text)
                w += IsWide(c) ? 1.0 : 0.6;
            return w * height * (widthFactor <= 0 ? 1.0 : widthFactor);
        }

        private static bool IsWide(char c) =>
            (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) ||
            (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) ||
            (c >= 0xFFE0 && c <= 0xFFE6) || char.IsSurrogate(c);

        /// <summary>Horizontal fraction of the width for a justification (0 left, 0.5 centre, 1 right).</summary>
        public static double HFraction(AttachmentPoint a)
        {
            switch (a)
            {
                case AttachmentPoint.TopCenter:
                case AttachmentPoint.MiddleCenter:
                case AttachmentPoint.BottomCenter:
                case AttachmentPoint.BaseCenter:
                case AttachmentPoint.BaseMid:
                case AttachmentPoint.BottomMid:
                case AttachmentPoint.MiddleMid:
                case AttachmentPoint.TopMid:
                    return 0.5;
                case AttachmentPoint.TopRight:
                case AttachmentPoint.MiddleRight:
                case AttachmentPoint.BottomRight:
                case AttachmentPoint.BaseRight:
                    return 1.0;
                default:
                    return 0.0;
            }
        }

        /// <summary>Vertical fraction of the height for a justification (0 base/bottom, 0.5 middle, 1 top).</summary>
        public static double VFraction(AttachmentPoint a)
        {
            switch (a)
            {
                case AttachmentPoint.TopLeft:
                case AttachmentPoint.TopCenter:
                case AttachmentPoint.TopRight:
                case AttachmentPoint.TopAlign:
                case AttachmentPoint.TopFit:
                case AttachmentPoint.TopMid:
                    return 1.0;
                case AttachmentPoint.MiddleLeft:
                case AttachmentPoint.MiddleCenter:
                case AttachmentPoint.MiddleRight:
                case AttachmentPoint.MiddleAlign:
                case AttachmentPoint.MiddleFit:
                case AttachmentPoint.MiddleMid:
                    return 0.5;
                default:
                    return 0.0;
            }
        }

        public static void ToModes(AttachmentPoint a, out TextHorizontalMode h, out TextVerticalMode v)
        {
            switch (a)
            {
                case AttachmentPoint.BaseAlign: case AttachmentPoint.BottomAlign: case AttachmentPoint.MiddleAlign: case AttachmentPoint.TopAlign:
                    h = TextHorizontalMode.TextAlign; break;
                case AttachmentPoint.BaseFit: case AttachmentPoint.BottomFit: case AttachmentPoint.MiddleFit: case AttachmentPoint.TopFit:
                    h = TextHorizontalMode.TextFit; break;
                case AttachmentPoint.BaseMid: case AttachmentPoint.BottomMid: case AttachmentPoint.MiddleMid: case AttachmentPoint.TopMid:
                    h = TextHorizontalMode.TextMid; break;
                default:
                    double f = HFraction(a);
                    h = f == 0 ? TextHorizontalMode.TextLeft : (f == 1 ? TextHorizontalMode.TextRight : TextHorizontalMode.TextCenter);
                    break;
            }
            switch (a)
            {
                case AttachmentPoint.TopLeft: case AttachmentPoint.TopCenter: case AttachmentPoint.TopRight:
                case AttachmentPoint.TopAlign: case AttachmentPoint.TopFit: case AttachmentPoint.TopMid:
                    v = TextVerticalMode.TextTop; break;
                case AttachmentPoint.MiddleLeft: case AttachmentPoint.MiddleCenter: case AttachmentPoint.MiddleRight:
                case AttachmentPoint.MiddleAlign: case AttachmentPoint.MiddleFit: case AttachmentPoint.MiddleMid:
                    v = TextVerticalMode.TextVerticalMid; break;
                case AttachmentPoint.BottomLeft: case AttachmentPoint.BottomCenter: case AttachmentPoint.BottomRight:
                case AttachmentPoint.BottomAlign: case AttachmentPoint.BottomFit: case AttachmentPoint.BottomMid:
                    v = TextVerticalMode.TextBottom; break;
                default:
                    v = TextVerticalMode.TextBase; break;
            }
        }

        public static AttachmentPoint FromModes(TextHorizontalMode h, TextVerticalMode v)
        {
            int row = v == TextVerticalMode.TextTop ? 0 : v == TextVerticalMode.TextVerticalMid ? 1 : v == TextVerticalMode.TextBottom ? 2 : 3;
            switch (h)
            {
                case TextHorizontalMode.TextAlign:
                    return new[] { AttachmentPoint.TopAlign, AttachmentPoint.MiddleAlign, AttachmentPoint.BottomAlign, AttachmentPoint.BaseAlign }[row];
                case TextHorizontalMode.TextFit:
                    return new[] { AttachmentPoint.TopFit, AttachmentPoint.MiddleFit, AttachmentPoint.BottomFit, AttachmentPoint.BaseFit }[row];
                case TextHorizontalMode.TextMid:
                    return new[] { AttachmentPoint.TopMid, AttachmentPoint.MiddleMid, AttachmentPoint.BottomMid, AttachmentPoint.BaseMid }[row];
                case TextHorizontalMode.TextCenter:
                    return new[] { AttachmentPoint.TopCenter, AttachmentPoint.MiddleCenter, AttachmentPoint.BottomCenter, AttachmentPoint.BaseCenter }[row];
                case TextHorizontalMode.TextRight:
                    return new[] { AttachmentPoint.TopRight, AttachmentPoint.MiddleRight, AttachmentPoint.BottomRight, AttachmentPoint.BaseRight }[row];
                default:
                    return new[] { AttachmentPoint.TopLeft, AttachmentPoint.MiddleLeft, AttachmentPoint.BottomLeft, AttachmentPoint.BaseLeft }[row];
            }
        }

        /// <summary>The four corners of a text box: origin at the lower left, along the direction, up by the height.</summary>
        public static List<Piece> Box(Point3d lowerLeft, Vector3d dir, Vector3d up, double width, double height)
        {
            Point3d a = lowerLeft, b = lowerLeft + dir * width, c = b + up * height, d = lowerLeft + up * height;
            return Geo.Outline(a, b, c, d);
        }

        /// <summary>The plain text of MText contents: formatting codes dropped, paragraph breaks as new lines.</summary>
        public static string PlainText(string contents)
        {
            if (string.IsNullOrEmpty(contents))
                return string.Empty;
            var sb = new StringBuilder();
            for (int i = 0; i < contents.Length; i++)
            {
                char c = contents[i];
                if (c == '{' || c == '}')
                    continue;
                if (c == '\\' && i + 1 < contents.Length)
                {
                    char k = contents[i + 1];
                    if (k == 'P' || k == 'n') { sb.Append('\n'); i++; continue; }
                    if (k == '\\' || k == '{' || k == '}') { sb.Append(k); i++; continue; }
                    if (k == '~') { sb.Append(' '); i++; continue; }
                    if ("LlOoKk".IndexOf(k) >= 0) { i++; continue; }
                    if ("ACcFfHhQqTWpS".IndexOf(k) >= 0)
                    {
                        int end = contents.IndexOf(';', i + 2);
                        if (end < 0) { i++; continue; }
                        if (k == 'S')
                        {
                            // Stacked text: the parts side by side.
                            sb.Append(contents.Substring(i + 2, end - i - 2).Replace('^', ' ').Replace('#', '/'));
                        }
                        i = end;
                        continue;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>A one-line text.</summary>
    public class DBText : Entity
    {
        private Point3d _position;
        private Point3d _alignmentPoint;
        private double _height;
        private double _widthFactor = 1.0;
        private double _rotation;
        private double _oblique;
        private string _textString = string.Empty;
        private ObjectId _textStyleId;
        private TextHorizontalMode _horizontalMode = TextHorizontalMode.TextLeft;
        private TextVerticalMode _verticalMode = TextVerticalMode.TextBase;
        private Vector3d _normal = Vector3d.ZAxis;

        public DBText()
        {
            var db = Database.Working;
            _height = db != null ? db.Header.Textsize : 2.5;
        }

        public Point3d Position
        {
            get { return _position; }
            set
            {
                AssertWriteEnabled();
                // A justified text keeps its shape: the alignment point moves with it.
                if (!IsDefaultAlignment)
                    _alignmentPoint = _alignmentPoint + (value - _position);
                _position = value;
            }
        }

        public Point3d AlignmentPoint
        {
            get { return _alignmentPoint; }
            set
            {
                AssertWriteEnabled();
                _alignmentPoint = value;
                Realign();
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                AssertWriteEnabled();
                _height = value;
                Realign();
            }
        }

        public double WidthFactor
        {
            get { return _widthFactor; }
            set
            {
                AssertWriteEnabled();
                _widthFactor = value;
                Realign();
            }
        }

        public double Rotation
        {
            get { return _rotation; }
            set
            {
                AssertWriteEnabled();
                _rotation = value;
                Realign();
            }
        }

        public double Oblique
        {
            get { return _oblique; }
            set
            {
                AssertWriteEnabled();
                _oblique = value;
            }
        }

        public string TextString
        {
            get { return _textString; }
            set
            {
                AssertWriteEnabled();
                _textString = value ?? string.Empty;
                Realign();
            }
        }

        public ObjectId TextStyleId
        {
            get { return ResolveTextStyle(_textStyleId); }
            set
            {
                AssertWriteEnabled();
                _textStyleId = value;
            }
        }

        public string TextStyleName
        {
            get
            {
                var rec = Record<TextStyleTableRecord>(TextStyleId);
                return rec != null ? rec.Name : "Standard";
            }
        }

        public TextHorizontalMode HorizontalMode
        {
            get { return _horizontalMode; }
            set
            {
                AssertWriteEnabled();
                bool wasDefault = IsDefaultAlignment;
                _horizontalMode = value;
                AfterJustify(wasDefault);
            }
        }

        public TextVerticalMode VerticalMode
        {
            get { return _verticalMode; }
            set
            {
                AssertWriteEnabled();
                bool wasDefault = IsDefaultAlignment;
                _verticalMode = value;
                AfterJustify(wasDefault);
            }
        }

        public AttachmentPoint Justify
        {
            get { return TextMeasure.FromModes(_horizontalMode, _verticalMode); }
            set
            {
                AssertWriteEnabled();
                bool wasDefault = IsDefaultAlignment;
                TextMeasure.ToModes(value, out _horizontalMode, out _verticalMode);
                AfterJustify(wasDefault);
            }
        }

        /// <summary>Left-justified on the base line: the position alone places the text.</summary>
        public bool IsDefaultAlignment => _horizontalMode == TextHorizontalMode.TextLeft && _verticalMode == TextVerticalMode.TextBase;

        internal Vector3d Normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        private bool IsAlignOrFit => _horizontalMode == TextHorizontalMode.TextAlign || _horizontalMode == TextHorizontalMode.TextFit;

        private void AfterJustify(bool wasDefault)
        {
            // A text that becomes justified is anchored where it stands.
            if (wasDefault && !IsDefaultAlignment)
                _alignmentPoint = AnchorOf(_position);
            Realign();
        }

        /// <summary>Places the text from its alignment point and justification (its position is recomputed).</summary>
        public void AdjustAlignment(Database db)
        {
            AssertWriteEnabled();
            Realign();
        }

        private void Realign()
        {
            if (IsDefaultAlignment || IsAlignOrFit)
                return;
            _position = PositionFor(_alignmentPoint);
        }

        private Vector3d Dir => Geo.DirInPlane(_normal, _rotation);

        private Vector3d Up => Geo.DirInPlane(_normal, _rotation + Math.PI / 2);

        internal double TextWidth => IsAlignOrFit ? _position.DistanceTo(_alignmentPoint) : TextMeasure.Width(_textString, _height, _widthFactor);

        private Vector3d AnchorOffset
        {
            get
            {
                var j = Justify;
                return Dir * (TextWidth * TextMeasure.HFraction(j)) + Up * (_height * TextMeasure.VFraction(j));
            }
        }

        private Point3d PositionFor(Point3d anchor) => anchor - AnchorOffset;

        private Point3d AnchorOf(Point3d position) => position + AnchorOffset;

        /// <summary>The box of the text on its base line; an empty text has no extents.</summary>
        internal override IEnumerable<Piece> Pieces() =>
            _textString.Length == 0 ? new List<Piece>() : TextMeasure.Box(_position, Dir, Up, TextWidth, _height);

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Vector3d dir = transform.Apply(Dir);
            Vector3d up = transform.Apply(Up);
            Vector3d newNormal = Geo.TransformNormal(transform, _normal);
            _position = transform.Apply(_position);
            _alignmentPoint = transform.Apply(_alignmentPoint);
            _normal = newNormal;
            if (up.Length > 0)
            {
                _height *= up.Length;
                // A scale that differs along and across the base line changes the width factor.
                _widthFactor *= dir.Length / up.Length;
            }
            // A mirrored text stays readable: it keeps its direction along the mirrored base line's other end.
            if (Geo.Cross(dir, up).DotProduct(newNormal) < 0)
                dir = -dir;
            _rotation = Geo.AngleInPlane(_normal, dir);
            Realign();
        }

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            db = db ?? Database.Working;
            if (db == null)
                return;
            _height = db.Header.Textsize;
            _textStyleId = db.Header.Textstyle;
        }
    }

    /// <summary>A paragraph text: contents with formatting codes, anchored at its location by its attachment point.</summary>
    public class MText : Entity
    {
        private Point3d _location;
        private string _contents = string.Empty;
        private AttachmentPoint _attachment = AttachmentPoint.TopLeft;
        private double _textHeight;
        private double _width;
        private double _rotation;
        private ObjectId _textStyleId;
        private Vector3d _normal = Vector3d.ZAxis;

        public MText()
        {
            var db = Database.Working;
            _textHeight = db != null ? db.Header.Textsize : 2.5;
        }

        public Point3d Location
        {
            get { return _location; }
            set
            {
                AssertWriteEnabled();
                _location = value;
            }
        }

        public string Contents
        {
            get { return _contents; }
            set
            {
                AssertWriteEnabled();
                _contents = value ?? string.Empty;
            }
        }

        /// <summary>The contents as plain text (formatting dropped, paragraphs on new lines).</summary>
        public string Text => TextMeasure.PlainText(_contents);

        public AttachmentPoint Attachment
        {
            get { return _attachment; }
            set
            {
                AssertWriteEnabled();
                _attachment = value;
            }
        }

        /// <summary>Changes the attachment point and moves the location so that the text stays where it is.</summary>
        public void SetAttachmentMovingLocation(AttachmentPoint value)
        {
            AssertWriteEnabled();
            Point3d lowerLeft = LowerLeft;
            _attachment = value;
            _location = lowerLeft + Offset;
        }

        internal double TextHeight
        {
            get { return _textHeight; }
            set { _textHeight = value; }
        }

        internal double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        internal double Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        internal ObjectId TextStyleId
        {
            get { return ResolveTextStyle(_textStyleId); }
            set { _textStyleId = value; }
        }

        internal Vector3d Normal
        {
            get { return _normal; }
            set { _normal = value; }
        }

        private Vector3d Dir => Geo.DirInPlane(_normal, _rotation);

        private Vector3d Up => Geo.DirInPlane(_normal, _rotation + Math.PI / 2);

        private string[] Lines => Text.Split('\n');

        private double BoxWidth
        {
            get
            {
                double w = 0;
                foreach (var line in Lines)
                    w = Math.Max(w, TextMeasure.Width(line, _textHeight, 1.0));
                return Math.Max(w, _width);
            }
        }

        /// <summary>Height of the text box: the lines at a spacing of 5/3 of the text height.</summary>
        private double BoxHeight => _textHeight * (1 + (Lines.Length - 1) * 5.0 / 3.0);

        /// <summary>From the lower left corner of the box to the location.</summary>
        private Vector3d Offset => Dir * (BoxWidth * TextMeasure.HFraction(_attachment)) + Up * (BoxHeight * TextMeasure.VFraction(_attachment));

        private Point3d LowerLeft => _location - Offset;

        internal override IEnumerable<Piece> Pieces() => TextMeasure.Box(LowerLeft, Dir, Up, BoxWidth, BoxHeight);

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Vector3d dir = transform.Apply(Dir);
            Vector3d up = transform.Apply(Up);
            Vector3d newNormal = Geo.TransformNormal(transform, _normal);
            _location = transform.Apply(_location);
            _normal = newNormal;
            if (up.Length > 0)
            {
                _textHeight *= up.Length;
                _width *= up.Length;
            }
            if (Geo.Cross(dir, up).DotProduct(newNormal) < 0)
                dir = -dir;
            _rotation = Geo.AngleInPlane(_normal, dir);
        }

        public override void SetDatabaseDefaults(Database db)
        {
            base.SetDatabaseDefaults(db);
            db = db ?? Database.Working;
            if (db == null)
                return;
            _textHeight = db.Header.Textsize;
            _textStyleId = db.Header.Textstyle;
        }
    }
}
