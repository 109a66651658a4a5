/*
 * Walks the configured driver windows and, for each one that is open, either clicks its configured
 * button or closes it, logging what it does. A failure on one window is logged and the loop goes
 * on, so one bad entry does not stop the others.
 */
using System;
using System.Collections.Generic;
using Taltatec.Vanguard.Infrastructure.Logging;
using Taltatec.Vanguard.ScanCommon.Models;

namespace Taltatec.Vanguard.ScanCommon.Helpers
{
    /// <summary>
    /// Handles the driver windows listed in the configuration: closes them, or presses their button.
    /// </summary>
    public class WindowHelper
    {
        private readonly INativeApi _nativeApi;

        public WindowHelper(INativeApi nativeApi)
        {
            _nativeApi = nativeApi;
        }

        /// <summary>
        /// With the default pressButton of false, windows are closed; with true, the button whose
        /// caption is ButtonCaption is clicked instead. A null list does nothing.
        /// </summary>
        public void CheckAndHandleNoPaperWindows(List<Window> windows, bool pressButton = false)
        {
            if (windows == null)
            {
                return;
            }

            foreach (var window in windows)
            {
                try
                {
                    // A window that is not open gives a zero handle and is skipped without
                    // logging.
                    var handle = _nativeApi.FindWindow(window.Title);
                    if (handle == IntPtr.Zero)
                    {
                        continue;
                    }

                    // Logging happens before the action, so the attempt is recorded even if the
                    // action throws.
                    LegacyLogger.LogInfo("Window {0} found: {1}", window.Title, pressButton ? "pressing " + window.ButtonCaption : "closing");
                    if (pressButton)
                    {
                        _nativeApi.PressButton(handle, window.ButtonCaption);
                    }
                    else
                    {
                        _nativeApi.CloseWindow(handle);
                    }
                }
                catch (Exception ex)
                {
                    LegacyLogger.LogError("Could not handle window " + window.Title, ex);
                }
            }
        }
    }
}
