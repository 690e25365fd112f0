/*
 * Hosts a Win32 child window inside WPF content through HwndHost. WPF calls BuildWindowCore to get
 * the handle to embed, which here is the stored hwnd field. On teardown WPF calls
 * DestroyWindowCore, which destroys that handle through user32.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace lansaTor.BaseControl
{
    public class HwndButton : HwndHost
    {
        IntPtr hwnd;
        /// <summary>
        /// Standard Win32 style flags for a child window and an initially visible window.
        /// </summary>
        const int WS_CHILD = 0x40000000;
        const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(
                int dwExStyle,
                string lpszClassName,
                string lpszWindowName,
                int style, int x, int y,
                int width, int height,
                IntPtr hwndParent,
                IntPtr hMenu,
                IntPtr hInstance,
                int lpParam
          );

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            return new HandleRef(this, hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
        }

        public HwndButton()
        {   
        }
    }
}
