/*
 * Tests WindowHelper with the test class itself acting as INativeApi, recording each native call
 * as text so the test can compare the exact sequence.
 */
using System;
using System.Collections.Generic;
using Taltatec.Vanguard.ScanCommon.Helpers;
using Taltatec.Vanguard.ScanCommon.Models;
using Xunit;

namespace Taltatec.Vanguard.Scan.Tests
{
    public class WindowHelperTests : INativeApi
    {
        private readonly List<string> _calls = new List<string>();

        [Fact]
        public void HandlesTheListedWindowsThatAreOpenAndGoesOnAfterAnError()
        {
            var windows = new List<Window>
            {
                new Window { Title = "Broken" },
                new Window { Title = "No paper", ButtonCaption = "Stop" },
                new Window { Title = "Closed" }
            };
            var helper = new WindowHelper(this);
            // A null window list must be handled without any native call.
            helper.CheckAndHandleNoPaperWindows(null);
            // With true as the second argument no call is recorded, since the expected list holds
            // just one press and one close, both from the next call.
            helper.CheckAndHandleNoPaperWindows(windows, true);
            // "Broken" throws and is skipped, "Closed" gives a zero handle and is left alone, and
            // "No paper" (handle 7) has Stop pressed and is then closed.
            helper.CheckAndHandleNoPaperWindows(windows);
            Assert.Equal(new[] { "press Stop", "close No paper" }, _calls);
        }

        public IntPtr FindWindow(string title) =>
            title == "Broken" ? throw new InvalidOperationException() : title == "No paper" ? new IntPtr(7) : IntPtr.Zero;

        public void PressButton(IntPtr window, string buttonCaption) => _calls.Add("press " + buttonCaption);

        /// <summary>
        /// "?" marks any handle other than the one FindWindow gave out.
        /// </summary>
        public void CloseWindow(IntPtr window) => _calls.Add("close " + (window == new IntPtr(7) ? "No paper" : "?"));
    }
}
