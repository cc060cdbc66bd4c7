using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ConstrainedExecution;

namespace SOLRELIO.DortaTro
{
        /// <summary>
        /// This is the standard COM IClassFactory, identified by its fixed IID. Method order must
        /// follow the vtable, so do not reorder.
        /// </summary>
        [ComImport]
        [ComVisible(false)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00000001-0000-0000-C000-000000000046")]
        public interface IClassFactory {
            /// <summary>
            /// PreserveSig returns the HRESULT as an int instead of throwing.
            /// </summary>
            [PreserveSig]
            int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

            [PreserveSig]
            int LockServer(bool fLock);
        }
        // Structures and constants
        [System.Flags]
        public enum REGCLS : uint
        {
            /// <summary>
            /// SINGLEUSE is 0, so it means no other flag is set and cannot be tested with HasFlag.
            /// </summary>
            SINGLEUSE = 0,              // class object only generates one instance
            MULTIPLEUSE = 1,            // same class object genereates multiple inst.
            MULTI_SEPARATE = 2,         // multiple use, but separate control over each context.
            SUSPENDED = 4,              // register is as suspended, will be activated.
            SURROGATE = 8               // must be used when a surrogate process
        }
        /// <summary>
        /// Sequential layout must mirror the Win32 MSG field order that GetMessage fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hWnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public POINT pt;
        }
}
