// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the disposable base of host objects and runtime class information.
using System;
using System.Collections.Generic;

namespace Valrolio.Quavirel.Runtime
{
    /// <summary>Base of every host object that can be disposed. The stand-in holds no native memory.</summary>
    public class DisposableWrapper : IDisposable
    {
        private IntPtr _unmanagedObject;
        private bool _autoDelete;

        public DisposableWrapper() { }

        protected DisposableWrapper(IntPtr unmanagedObject, bool autoDelete)
        {
            _unmanagedObject = unmanagedObject;
            _autoDelete = autoDelete;
        }

        /// <summary>Pointer handed to the protected constructor (none for the stand-in's own objects).</summary>
        public IntPtr UnmanagedObject => _unmanagedObject;

        public bool AutoDelete => _autoDelete;

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (_unmanagedObject != IntPtr.Zero && _autoDelete)
                DeleteUnmanagedObject();
            _unmanagedObject = IntPtr.Zero;
        }

        protected virtual void DeleteUnmanagedObject() { }
    }

    /// <summary>Base of host runtime objects.</summary>
    public class RXObject : DisposableWrapper
    {
        public RXObject() { }

        protected RXObject(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete) { }

        /// <summary>Runtime class of a managed host type.</summary>
        public static RXClass GetClass(Type type) => RXClass.For(type);

        /// <summary>Runtime class of this object.</summary>
        public RXClass GetRXClass() => RXClass.For(GetType());

        /// <summary>Wraps a native pointer: the stand-in has none to wrap.</summary>
        public static object Create(IntPtr unmanagedPointer, bool autoDelete) => null;
    }

    /// <summary>Runtime class: name ("AcDb" + class name), DXF name and derivation.</summary>
    public class RXClass : RXObject
    {
        private static readonly Dictionary<Type, RXClass> s_classes = new Dictionary<Type, RXClass>();

        private static readonly Dictionary<string, string> s_dxfNames = new Dictionary<string, string>
        {
            { "BlockReference", "INSERT" },
            { "Polyline", "LWPOLYLINE" },
            { "DBText", "TEXT" },
            { "AttributeDefinition", "ATTDEF" },
            { "AttributeReference", "ATTRIB" },
            { "DBPoint", "POINT" },
            { "RotatedDimension", "DIMENSION" },
            { "AlignedDimension", "DIMENSION" },
            { "Dimension", "DIMENSION" },
            { "DBDictionary", "DICTIONARY" },
            { "BlockTableRecord", "BLOCK_RECORD" },
            { "LayerTableRecord", "LAYER" },
            { "LinetypeTableRecord", "LTYPE" },
            { "TextStyleTableRecord", "STYLE" },
            { "DimStyleTableRecord", "DIMSTYLE" },
            { "RegAppTableRecord", "APPID" },
            { "ViewTableRecord", "VIEW" },
            { "ViewportTableRecord", "VPORT" },
            { "DrawOrderTable", "SORTENTSTABLE" },
            { "MlineStyle", "MLINESTYLE" },
        };

        private RXClass(Type type)
        {
            Type = type;
            Name = "AcDb" + type.Name;
            string dxf;
            DxfName = s_dxfNames.TryGetValue(type.Name, out dxf) ? dxf : type.Name.ToUpperInvariant();
        }

        internal static RXClass For(Type type)
        {
            if (type == null)
                return null;
            lock (s_classes)
            {
                RXClass c;
                if (!s_classes.TryGetValue(type, out c))
                {
                    c = new RXClass(type);
                    s_classes.Add(type, c);
                }
                return c;
            }
        }

        /// <summary>The managed type this class describes.</summary>
        public Type Type { get; }

        public string Name { get; }

        public string DxfName { get; }

        public RXClass MyParent => Type.BaseType == null ? null : For(Type.BaseType);

        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);

        protected override void Dispose(bool disposing)
        {
            // Runtime classes are shared: disposing one leaves it usable.
        }

        public override string ToString() => Name;
    }
}
