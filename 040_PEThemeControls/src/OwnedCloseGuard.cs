/*
 * Keeps one process-wide timestamp of the last dialog close and answers, at most once per close,
 * whether a close request arrives within the system double-click time after it.
 */
using System;
using System.Runtime.InteropServices;

namespace PETheme.Controls
{
    /// <summary>
    /// Remembers when a dialog closed, so that a close click landing on the window
    /// beneath within the double-click time right afterwards can be ignored.
    /// The check is one-shot: it is disarmed after the first query.
    /// </summary>
    public static class OwnedCloseGuard
    {
        private static int _closedTick;
        private static bool _armed;

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        public static void MarkClosed()
        {
            _closedTick = Environment.TickCount;
            _armed = true;
        }

        public static bool ShouldIgnoreUserClose()
        {
            if (!_armed)
                return false;

            // Single latch - only the first close after a dialog is checked
            _armed = false;

            // Unchecked subtraction stays correct when TickCount wraps; for example, a close at
            // 1000 queried at 1300 gives 300, which is inside a 500 ms window, so the close is
            // ignored.
            var elapsed = unchecked(Environment.TickCount - _closedTick);
            var window = 500;
            try
            {
                // The system double-click time, when reported, replaces the 500 ms default
                var doubleClickTime = (int)GetDoubleClickTime();
                if (doubleClickTime > 0)
                    window = doubleClickTime;
            }
            catch (EntryPointNotFoundException)
            {
                // Keep the default
            }

            // A negative elapsed value never counts as inside the window.
            return elapsed >= 0 && elapsed <= window;
        }
    }
}
