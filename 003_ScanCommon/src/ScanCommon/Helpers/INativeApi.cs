using System;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// The windows of other programs.
    /// </summary>
    public interface INativeApi
    {
        /// <summary>The top-level window with this title, or <see cref="IntPtr.Zero"/>.</summary>
        IntPtr FindWindow(string title);

        void PressButton(IntPtr window, string buttonCaption);

        void CloseWindow(IntPtr window);
    }
}
