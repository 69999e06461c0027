/*
 * Wraps three Win32 calls behind public methods. deleteObject frees a GDI object such as
 * createQRCode's bitmap handle and returns nonzero on success. getCursorPos fills POINT with
 * screen coordinates, and setCursorPos moves the cursor.
 */
using System;
using System.Runtime.InteropServices;

namespace ClinetEV
{
    /// <summary>
    /// Win32 的 POINT 结构，GetCursorPos 用。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    public class NativeMethods
    {
        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        static extern int DeleteObject(IntPtr o);
        
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetCursorPos(out POINT pt);

        [DllImport("User32")]
        static extern void SetCursorPos(int x, int y);

        public static int deleteObject(IntPtr o)
        {
            return DeleteObject(o);
        }

        public static bool getCursorPos(out POINT pt)
        {
            return GetCursorPos(out pt);
        }

        /// <summary>
        /// setCursorPos is an instance method, unlike the other two, so calling it needs a
        /// NativeMethods object.
        /// </summary>
        public void setCursorPos(int x, int y)
        {
            SetCursorPos( x,  y);
        }
    }
}
