// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the native plumbing that the host-side files of part 2
// use (NativeRef<T>, the native struct shims, WrapperAttribute). The stand-in has no native host: the shims are empty
// structs whose methods answer "nothing there".
using System;
using System.Runtime.InteropServices;

namespace Valrolio.Quavirel.Runtime
{
    /// <summary>A typed pointer to a native object.</summary>
    public unsafe struct NativeRef<T> where T : unmanaged
    {
        private readonly T* _ptr;

        public NativeRef(IntPtr p)
        {
            _ptr = (T*)p.ToPointer();
        }

        public NativeRef(void* p)
        {
            _ptr = (T*)p;
        }

        public static NativeRef<T> Null
        {
            get { return new NativeRef<T>(IntPtr.Zero); }
        }

        public T* Ptr
        {
            get { return _ptr; }
        }

        public ref T Ref
        {
            get { return ref *_ptr; }
        }

        public bool IsNull()
        {
            return _ptr == null;
        }

        /// <summary>Frees memory that the stand-in allocated for a native shim.</summary>
        public void Free()
        {
            if (_ptr != null)
                Marshal.FreeHGlobal(new IntPtr(_ptr));
        }
    }

    internal static unsafe class NativeRefExtensions
    {
        /// <summary>Takes a window handle as the window object behind it.</summary>
        internal static NativeRef<CWnd> AsCWnd(this NativeRef<HWND__> hwnd)
        {
            return new NativeRef<CWnd>(hwnd.Ptr);
        }
    }

    /// <summary>Names the native class that a managed wrapper wraps.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WrapperAttribute : Attribute
    {
        public WrapperAttribute(string nativeClassName)
        {
            NativeClassName = nativeClassName;
        }

        public string NativeClassName { get; }
    }

    /// <summary>Native window object (shim).</summary>
    internal struct CWnd
    {
    }

    /// <summary>Native window handle (shim).</summary>
    internal struct HWND__
    {
    }

    /// <summary>Native COM interface (shim).</summary>
    internal struct IUnknown
    {
    }
}

namespace Valrolio.Quavirel.std
{
    /// <summary>Native map (shim).</summary>
    internal struct map
    {
    }
}
