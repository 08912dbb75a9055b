using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SigToolESIDeviceGV.Tests
{
    /// <summary>
    /// Drives the forms as a user does: the pointer (the pen) moved and pressed with xdotool, and
    /// the message loop pumped while waiting.
    /// </summary>
    internal static class UiDriver
    {
        internal static Form Show(Form form, Control content)
        {
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(100, 60);
            if (content != null)
                form.Controls.Add(content);
            form.Show();
            Pump(() => false, 300);
            return form;
        }

        /// <summary>Presses the button at the first point, moves through the others, releases.</summary>
        internal static void Stroke(Control on, Func<bool> until, params Point[] points)
        {
            Point[] s = points.Select(on.PointToScreen).ToArray();
            Xdotool($"mousemove {s[0].X} {s[0].Y} mousedown 1" + string.Concat(s.Skip(1).Select(p => $" sleep 0.04 mousemove {p.X} {p.Y}")) + " sleep 0.04 mouseup 1", until);
        }

        /// <summary>Runs xdotool, then pumps until the condition holds (at most 5 s), or 300 ms without one.</summary>
        internal static void Xdotool(string args, Func<bool> until)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                Pump(() => xdotool.HasExited, 5000);
            Pump(until ?? (() => false), until == null ? 300 : 5000);
        }

        internal static void Pump(Func<bool> until, int ms)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Application.DoEvents();
        }
    }
}
