/*
 * Implements INativeApi with user32: finds top-level windows by exact title, clicks a child
 * control of class "Button" found by its caption, and closes windows by sending WM_CLOSE.
 * SendMessage is synchronous, so each call waits until the target window has handled the message.
 */
using System;
using System.Runtime.InteropServices;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// The windows of other programs through user32.
    /// </summary>
    public class WinApiHelper : INativeApi
    {
        private const uint BmClick = 0x00F5;
        private const uint WmClose = 0x0010;

        /// <summary>
        /// A null class name lets a window of any class match.
        /// </summary>
        public IntPtr FindWindow(string title) => FindWindow(null, title);

        public void PressButton(IntPtr window, string buttonCaption)
        {
            var button = FindWindowEx(window, IntPtr.Zero, "Button", buttonCaption);
            // If no button has this caption, nothing happens and no error is raised.
            if (button != IntPtr.Zero)
            {
                SendMessage(button, BmClick, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public void CloseWindow(IntPtr window) => SendMessage(window, WmClose, IntPtr.Zero, IntPtr.Zero);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);
    }
}
