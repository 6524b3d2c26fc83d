/*
 * Win32 helpers that place a dialog over a native parent window and set a window attribute, using
 * the pointer-sized call in 64-bit processes and the 32-bit call otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SystemBuilder
{
    static class Interop
    {
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong32(System.IntPtr hWnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        static extern System.IntPtr SetWindowLongPtr64(System.IntPtr hWnd, int nIndex, System.IntPtr dwNewLong);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(System.IntPtr hWnd, out RECT rect);

        public static void CenterDialog(Form dlg, System.IntPtr parentWnd)
        {
            RECT rc;
            // Get the size of the parent window.
            if (GetWindowRect(parentWnd, out rc))
            {
                // Centres the dialog on the parent's midpoint: a parent with left 100 and right
                // 900 and a dialog of width 400 give x = (900 + 100 - 400) / 2 = 300. If
                // GetWindowRect fails, the location is left unchanged.
                dlg.SetDesktopLocation((rc.right + rc.left - dlg.Width) / 2, (rc.bottom + rc.top - dlg.Height) / 2);
            }
        }

        public static System.IntPtr SetWindowLongPtr(System.IntPtr hWnd, int nIndex, System.IntPtr dwNewLong)
        {
            if (System.IntPtr.Size == 8)
            {
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            }

            // In a 32-bit process the new value is narrowed with ToInt32, and the returned
            // previous value is widened back into an IntPtr.
            return new System.IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }
    }
}
