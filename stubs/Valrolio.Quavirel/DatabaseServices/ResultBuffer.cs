// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): typed values, result buffers (XData, Xrecord data, filters) and DXF group codes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>DXF group codes. The values are the group codes kept in drawing files and XData.</summary>
    public enum DxfCode
    {
        Invalid = -9999,
        XDictionary = -6,
        PReactors = -5,
        Operator = -4,
        XDataStart = -3,
        FirstEntityId = -2,
        HeaderId = -2,
        End = -1,
        Start = 0,
        Text = 1,
        XRefPath = 1,
        ShapeName = 2,
        BlockName = 2,
        AttributeTag = 2,
        SymbolTableName = 2,
        MlineStyleName = 2,
        SymbolTableRecordName = 2,
        AttributePrompt = 3,
        DimStyleName = 3,
        LinetypeProse = 3,
        TextFontFile = 3,
        Description = 3,
        DimPostString = 3,
        TextBigFontFile = 4,
        DimensionAlternativePrefixSuffix = 4,
        CLShapeName = 4,
        SymbolTableRecordComments = 4,
        Handle = 5,
        DimensionBlock = 5,
        DimBlk1 = 6,
        LinetypeName = 6,
        DimBlk2 = 7,
        TextStyleName = 7,
        LayerName = 8,
        CLShapeText = 9,
        XCoordinate = 10,
        YCoordinate = 20,
        ZCoordinate = 30,
        Elevation = 38,
        Thickness = 39,
        Real = 40,
        TxtSize = 40,
        ViewportHeight = 40,
        TxtStyleXScale = 41,
        ViewWidth = 41,
        LinetypeScale = 48,
        DashLength = 49,
        Angle = 50,
        ViewportSnapAngle = 50,
        Visibility = 60,
        LayerLinetype = 61,
        Color = 62,
        HasSubentities = 66,
        ViewportVisibility = 67,
        ViewportActive = 68,
        ViewportNumber = 69,
        Int16 = 70,
        Int32 = 90,
        NormalX = 210,
        NormalY = 220,
        NormalZ = 230,
        Subclass = 100,
        ControlString = 102,
        DimVarHandle = 105,
        UcsOrg = 110,
        UcsOrientationX = 111,
        UcsOrientationY = 112,
        Int64 = 160,
        LineWeight = 370,
        PlotStyleNameType = 380,
        PlotStyleNameId = 390,
        Int8 = 280,
        Bool = 290,
        SoftPointerId = 330,
        HardPointerId = 340,
        SoftOwnershipId = 350,
        HardOwnershipId = 360,
        LayoutName = 410,
        ColorRgb = 420,
        ColorName = 430,
        Alpha = 440,
        Comment = 999,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003,
        ExtendedDataBinaryChunk = 1004,
        ExtendedDataHandle = 1005,
        ExtendedDataXCoordinate = 1010,
        ExtendedDataWorldXCoordinate = 1011,
        ExtendedDataWorldXDisp = 1012,
        ExtendedDataWorldXDir = 1013,
        ExtendedDataYCoordinate = 1020,
        ExtendedDataWorldYCoordinate = 1021,
        ExtendedDataWorldYDisp = 1022,
        ExtendedDataWorldYDir = 1023,
        ExtendedDataZCoordinate = 1030,
        ExtendedDataWorldZCoordinate = 1031,
        ExtendedDataWorldZDisp = 1032,
        ExtendedDataWorldZDir = 1033,
        ExtendedDataReal = 1040,
        ExtendedDataDist = 1041,
        ExtendedDataScale = 1042,
        ExtendedDataInteger16 = 1070,
        ExtendedDataInteger32 = 1071,
        // XData has no 64-bit integer group: such values are kept as 32-bit integers (1071), as the plug-in reads them back.
        ExtendedDataInteger64 = 1071,
    }

    /// <summary>A group code with its value.</summary>
    public struct TypedValue : IEquatable<TypedValue>
    {
        private readonly short _typeCode;
        private readonly object _value;

        public TypedValue(int typeCode, object value)
        {
            _typeCode = (short)typeCode;
            _value = value;
        }

        public TypedValue(int typeCode) : this(typeCode, null) { }

        public short TypeCode => _typeCode;

        public object Value => _value;

        public bool Equals(TypedValue other) => _typeCode == other._typeCode && Equals(_value, other._value);

        public override bool Equals(object obj) => obj is TypedValue && Equals((TypedValue)obj);

        public override int GetHashCode() => _typeCode ^ (_value == null ? 0 : _value.GetHashCode());

        public static bool operator ==(TypedValue a, TypedValue b) => a.Equals(b);

        public static bool operator !=(TypedValue a, TypedValue b) => !a.Equals(b);

        public override string ToString() =>
            "(" + _typeCode.ToString(CultureInfo.InvariantCulture) + "," + Convert.ToString(_value, CultureInfo.InvariantCulture) + ")";
    }

    /// <summary>Stored values take the type their group code has in a drawing (as the host keeps XData and Xrecord data).</summary>
    internal static class GroupCodeValues
    {
        internal static TypedValue Normalize(TypedValue tv)
        {
            int code = tv.TypeCode;
            object v = tv.Value;
            if (v == null)
                return tv;
            Type target = TargetType(code);
            if (target == null || target.IsInstanceOfType(v))
                return tv;
            try
            {
                if (target == typeof(Point3d))
                {
                    if (v is Point2d)
                        return new TypedValue(code, new Point3d(((Point2d)v).X, ((Point2d)v).Y, 0));
                    if (v is Vector3d)
                        return new TypedValue(code, new Point3d(((Vector3d)v).X, ((Vector3d)v).Y, ((Vector3d)v).Z));
                    return tv;
                }
                if (target == typeof(string) && v is Handle)
                    return new TypedValue(code, v.ToString());
                if (v is IConvertible)
                    return new TypedValue(code, Convert.ChangeType(v, target, CultureInfo.InvariantCulture));
            }
            catch (System.Exception)
            {
                // A value that does not convert is kept as given.
            }
            return tv;
        }

        private static Type TargetType(int code)
        {
            if (code >= 1000 && code <= 1009)
                return code == 1004 ? null : typeof(string);
            if (code >= 1010 && code <= 1039)
                return typeof(Point3d);
            if (code >= 1040 && code <= 1059)
                return typeof(double);
            if (code >= 1060 && code <= 1070)
                return typeof(short);
            if (code == 1071)
                return typeof(int);
            if (code >= 0 && code <= 9)
                return typeof(string);
            if (code >= 10 && code <= 18)
                return typeof(Point3d);
            if (code >= 38 && code <= 59)
                return typeof(double);
            if (code >= 60 && code <= 79)
                return typeof(short);
            if (code >= 90 && code <= 99)
                return typeof(int);
            if (code >= 140 && code <= 149)
                return typeof(double);
            if (code >= 160 && code <= 169)
                return typeof(long);
            if (code >= 170 && code <= 179)
                return typeof(short);
            if (code >= 270 && code <= 289)
                return typeof(short);
            if (code >= 290 && code <= 299)
                return typeof(bool);
            if (code >= 300 && code <= 309)
                return typeof(string);
            if (code == 999)
                return typeof(string);
            return null;
        }
    }

    /// <summary>An ordered list of typed values.</summary>
    public sealed class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer() { }

        public ResultBuffer(params TypedValue[] values)
        {
            if (values != null)
                _values.AddRange(values);
        }

        internal ResultBuffer(IEnumerable<TypedValue> values)
        {
            if (values != null)
                _values.AddRange(values);
        }

        private GCHandle _resbuf;

        /// <summary>
        /// The pointer handed to the engine library (stubs/GcCore) in place of a native resbuf: a handle to this buffer,
        /// which the host's side turns back into it (<see cref="FromResbuf"/>); it lives until the buffer is disposed.
        /// </summary>
        public IntPtr ResbufObject
        {
            get
            {
                if (!_resbuf.IsAllocated)
                    _resbuf = GCHandle.Alloc(this);
                return GCHandle.ToIntPtr(_resbuf);
            }
        }

        /// <summary>The buffer behind a <see cref="ResbufObject"/> pointer (null for none).</summary>
        internal static ResultBuffer FromResbuf(IntPtr resbuf) => resbuf == IntPtr.Zero ? null : GCHandle.FromIntPtr(resbuf).Target as ResultBuffer;

        protected override void Dispose(bool disposing)
        {
            if (_resbuf.IsAllocated)
                _resbuf.Free();
            base.Dispose(disposing);
        }

        public void Add(TypedValue value) => _values.Add(value);

        public void Add(object value)
        {
            if (value is TypedValue)
                _values.Add((TypedValue)value);
            else
                throw new ArgumentException("not a TypedValue", nameof(value));
        }

        public TypedValue[] AsArray() => _values.ToArray();

        internal List<TypedValue> Values => _values;

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);

        IEnumerator<TypedValue> IEnumerable<TypedValue>.GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();

        public override bool Equals(object obj)
        {
            var other = obj as ResultBuffer;
            if (other == null || other._values.Count != _values.Count)
                return false;
            for (int i = 0; i < _values.Count; i++)
                if (!_values[i].Equals(other._values[i]))
                    return false;
            return true;
        }

        public override int GetHashCode() => _values.Count;

        public override string ToString() => "(" + string.Join(" ", _values) + ")";
    }

    /// <summary>Enumerates the typed values of a <see cref="ResultBuffer"/>.</summary>
    public class ResultBufferEnumerator : IEnumerator<TypedValue>
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            _values = values;
        }

        public TypedValue Current => _values[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _values.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }
}
