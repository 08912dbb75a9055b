/*
 * Drives the two signature forms with the real pointer. SigPlusControlGV is checked for the
 * packets it raises, the images it renders, background file loading, and how SigString and
 * SigCapture interact; SigPlusView is checked through its private buttons, list and mask box,
 * reached by reflection. Stroke and Xdotool are given a condition that shows when the form has
 * reacted, before the assertions read stroke data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AxSIGPLUSLib;
using SollaRix;
using Xunit;
using static SigToolESIDeviceGV.Tests.UiDriver;

namespace SigToolESIDeviceGV.Tests
{
    // The pen is the pointer over the SigPlus control, driven with xdotool.
    public class SigPlusJobTests
    {
        [Fact]
        public void SigPlusControlGVReportsStrokesRendersAndKeepsTabletState()
        {
            var gv = new SigPlusControlGV { Dock = DockStyle.Fill };
            using (Form form = Show(new Form { ClientSize = new Size(660, 280) }, gv))
            {
                AxSigPlus ax = gv.SigPlusRCW;
                var packets = new List<int[]>();
                // Each packet is recorded as x, y, pressure in arrival order.
                gv.Packet += (s, x, y, p) => packets.Add(new[] { x, y, p });

                gv.SigCapture = true;
                Stroke(ax, () => packets.Count > 0, new Point(40, 40), new Point(120, 90));
                // Clearing drops the first stroke, so the checks below see only the three-point
                // stroke.
                gv.Clear();
                packets.Clear();
                Stroke(ax, () => packets.Count > 0, new Point(60, 100), new Point(200, 60), new Point(300, 160));

                Assert.Equal(1, ax.GetNumberOfStrokes());
                int n = ax.GetNumPointsForStroke(0);
                Assert.Equal(3, n);
                // Each stored point is scaled by 2540/410 in integer arithmetic, e.g. a stored x
                // of 410 becomes 2540, and a final -1,-1,-1 packet is expected after the stroke.
                var expected = Enumerable.Range(0, n).Select(i => new[] {
                    ax.GetPointXValue(0, (short)i) * 2540 / 410, ax.GetPointYValue(0, (short)i) * 2540 / 410, ax.GetPointPValue(0, (short)i) })
                    .Concat(new[] { new[] { -1, -1, -1 } });
                Assert.Equal(expected, packets);

                using (Image image = gv.GetSignatureImage(400, 150, false))
                {
                    Assert.Equal(new Size(400, 150), image.Size);
                    var bmp = (Bitmap)image;
                    // At least one pixel darker than half brightness shows the stroke was drawn.
                    Assert.Contains(Enumerable.Range(0, 400 * 150), i => bmp.GetPixel(i % 400, i / 400).GetBrightness() < 0.5f);
                }
                // Zero width and height give a 1000 by 350 image, and rendering leaves capture on.
                using (Image image = gv.GetSignatureImage(0, 0))
                    Assert.Equal(new Size(1000, 350), image.Size);
                Assert.True(gv.SigCapture);

                string background = Path.GetTempFileName();
                using (var bmp = new Bitmap(8, 8))
                    bmp.Save(background);
                Assert.True(gv.SetBackgroundImageFile(background));
                // Once the file is deleted the same call returns false.
                File.Delete(background);
                Assert.False(gv.SetBackgroundImageFile(background));

                string sig = gv.SigString;
                // Assigning SigString keeps SigCapture as it was in both states, and the reloaded
                // signature still has three tablet points.
                gv.SigCapture = false;
                gv.SigString = sig;
                Assert.False(gv.SigCapture);
                gv.SigCapture = true;
                gv.SigString = sig;
                Assert.True(gv.SigCapture);
                Assert.Equal(3, ax.NumberOfTabletPoints());
            }
        }

        [Fact]
        public void SigPlusViewSwitchesCaptureEditsTheMaskAndListsPenEvents()
        {
            using (var view = new SigPlusView())
            {
                Show(view, null);
                // Controls are read from private fields by name, so renaming one in SigPlusView
                // breaks this test at run time.
                T Get<T>(string name) => (T)typeof(SigPlusView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                void Click(string button) => Get<Button>(button).PerformClick();
                var ax = Get<AxSigPlus>("axSigPlus");
                var list = Get<ListBox>("LB_Info");
                var mask = Get<NumericUpDown>("NUD_MASK");
                var items = new Func<List<string>>(() => list.Items.Cast<string>().ToList());
                var showPoints = Get<Control>("RB_SHOWPOINTS");
                void ToggleShowPoints()
                {
                    // Clicks six pixels in from the left edge, vertically centred, to toggle the
                    // show-points control with a real click.
                    Point box = showPoints.PointToScreen(new Point(6, showPoints.Height / 2));
                    Xdotool($"mousemove {box.X} {box.Y} click 1", null);
                }

                Click("BT_START");
                Assert.Equal(1, ax.TabletState);
                // Getting the mask shows 0x87; after setting 0x05, the autofire buttons add and
                // then remove 0x80.
                Click("BT_EM_GET");
                Assert.Equal(0x87, mask.Value);
                mask.Value = 0x05;
                Click("BT_EM_SET");
                Assert.Equal(0x05, ax.GetEventEnableMask());
                Click("BT_AUTOFIRE_SET");
                Assert.Equal(0x85, ax.GetEventEnableMask());
                Click("BT_AUTOFIRE_RESET");
                Assert.Equal(0x05, ax.GetEventEnableMask());

                Click("BT_START");
                ToggleShowPoints();
                Stroke(ax, () => items().Any(i => i.StartsWith("PenUp")), new Point(50, 50), new Point(150, 80), new Point(250, 120), new Point(350, 90));
                // The span is the time of the last point minus that of the first.
                int n = ax.GetNumPointsForStroke(0), span = ax.GetPointTValue(0, (short)(n - 1)) - ax.GetPointTValue(0, 0);
                Assert.Equal(4, n);
                Assert.True(span > 0);
                Assert.StartsWith("PenDown Event", items()[0]);
                // Expected order: a PenDown line, n PenPoint lines, one more line, then the stroke
                // count and a points-and-span summary.
                Assert.Equal(new[] { "PenPoint" }, items().Skip(1).Take(n).Select(i => i.Split(' ')[0]).Distinct());
                Assert.Equal(new[] { "  nStrokes: 1", $"  Stroke (0) has {n} points. Span: {span} ms" }, items().Skip(n + 2).Take(2));
                Assert.Equal(n, items().Count(i => i.StartsWith("  X:")));

                Point onList = list.PointToScreen(new Point(20, 10));
                // A double click on the list empties it.
                Xdotool($"mousemove {onList.X} {onList.Y} click --repeat 2 --delay 80 1", () => list.Items.Count == 0);
                Assert.Empty(items());

                ToggleShowPoints();
                Stroke(ax, () => items().Any(i => i.StartsWith("PenUp")), new Point(60, 200), new Point(200, 220));
                // With show-points toggled off again, the stroke adds no PenPoint or point lines.
                Assert.DoesNotContain(items(), i => i.StartsWith("PenPoint") || i.StartsWith("  X:"));

                Click("BT_STOP");
                Assert.Equal(0, ax.TabletState);
            }
        }
    }
}
