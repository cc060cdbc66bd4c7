using System;
using System.Runtime.InteropServices;

namespace DwmNative
{
    internal class DwmApi
    {
        [DllImport("DwmApi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
        public static extern int ExtendFrameIntoClientArea(IntPtr hwnd, ref Margins margins);

        public struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }
    }
}
