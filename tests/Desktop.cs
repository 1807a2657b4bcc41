using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monitor.Tests
{
    /// <summary>
    /// A user at the desktop (xdotool on the virtual display)
    /// </summary>
    static class Desktop
    {
        /// <summary>
        /// Answers the dialogs that the next call opens: for each window title in turn, waits until
        /// that window shows, then runs the xdotool commands after it ("type ...", "key ...")
        /// </summary>
        public static void Answer(params string[] script)
        {
            string shell = string.Join("; ", script.Select(s => s.StartsWith("type ") || s.StartsWith("key ")
                ? "xdotool " + s
                : "xdotool search --sync --onlyvisible --name '^" + s + "$' > /dev/null; sleep 1"));
            Process.Start(new ProcessStartInfo("timeout", "60 sh -c \"" + shell + "\"") { UseShellExecute = false });
        }

        /// <summary>
        /// Runs the window's events until the condition holds or the time is up
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
