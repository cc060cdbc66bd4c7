using System;
using System.Runtime.InteropServices;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Win32 message queue calls of the COM server's message loop.
    /// </summary>
    internal static class NativeMethod
    {
        /// <summary>
        /// Waits for the next message of the thread; false on WM_QUIT.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        /// <summary>
        /// This turns key messages into character messages, so it goes between GetMessage and
        /// DispatchMessage.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TranslateMessage([In] ref MSG lpMsg);

        /// <summary>
        /// This hands the message to its window procedure and returns that procedure's result.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage([In] ref MSG lpMsg);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause when this returns false.
        /// Posting WM.QUIT to the loop's thread makes its GetMessage return false.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint idThread, uint Msg, UIntPtr wParam, IntPtr lParam);
    }

    /// <summary>
    /// COM library calls of the COM server.
    /// </summary>
    internal static class COMNative
    {
        /// <summary>
        /// Takes back a class factory that CoRegisterClassObject registered.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(uint dwRegister);
    }

    /// <summary>
    /// Window message numbers.
    /// </summary>
    internal static class WM
    {
        /// <summary>
        /// This is the Win32 WM_QUIT message.
        /// </summary>
        public const uint QUIT = 0x0012;
    }

    /// <summary>
    /// Win32 POINT: the cursor position of a message.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        /// <summary>
        /// These are screen coordinates. Sequential layout with X before Y matches the native
        /// struct.
        /// </summary>
        public int X;
        public int Y;
    }
}
