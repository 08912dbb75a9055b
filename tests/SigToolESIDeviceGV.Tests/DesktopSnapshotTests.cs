/*
 * Checks that DesktopSnapshot survives being written with ToString and read back, and that
 * malformed text is refused without changing the snapshot. A third test draws a Bezier built by
 * Points4Bezier on an 80 by 40 bitmap and samples pixels to check the width of its dots. The round
 * trip passes its text to the constructor together with a registry index, which is not carried in
 * the text.
 */
using System;
using System.Drawing;
using SollaRix;
using Xunit;

namespace SigToolESIDeviceGV.Tests
{
    public class DesktopSnapshotTests
    {
        [Fact]
        public void TextRoundTripKeepsNameIndexTimestampAndBounds()
        {
            var snapshot = new DesktopSnapshot
            {
                SelectDisplayName = @"\\.\DISPLAY2",
                SelectBoundIndex = 1,
                Timestamp = new DateTime(2026, 3, 4, 5, 6, 7),
            };
            Assert.True(snapshot.AddDisplayBound(new Rectangle(0, 0, 1280, 1024)));
            Assert.True(snapshot.AddDisplayBound(new Rectangle(1280, 0, 1280, 800)));
            // This rectangle spans x 1270 to 1370, so it overlaps both bounds already added. The
            // test expects AddDisplayBound to refuse it, which leaves exactly two bounds to carry
            // through the text.
            Assert.False(snapshot.AddDisplayBound(new Rectangle(1270, 10, 100, 100)));

            // The 3 is given here and is not read from the text, so RegistryIndex can only come
            // from this argument.
            var copy = new DesktopSnapshot(snapshot.ToString(), 3);

            Assert.Equal(@"\\.\DISPLAY2", copy.SelectDisplayName);
            Assert.Equal(1, copy.SelectBoundIndex);
            Assert.Equal(snapshot.Timestamp, copy.Timestamp);
            Assert.Equal(2, copy.DisplayBounds.Count);
            Assert.Equal(snapshot.DisplayBounds, copy.DisplayBounds);
            Assert.Equal(3, copy.RegistryIndex);
        }

        [Fact]
        public void MalformedTextLeavesTheSnapshotUnchanged()
        {
            var snapshot = new DesktopSnapshot { SelectDisplayName = "kept", SelectBoundIndex = 2 };

            // Going by the well-formed cases, the text is name|timestamp|index|bounds. The three
            // lines break it in turn: too few fields, a timestamp that does not parse, and an
            // index that is not a number.
            Assert.False(snapshot.ScanFromString("only|three|fields"));
            Assert.False(snapshot.ScanFromString("name|not a date|0|0, 0, 1, 1"));
            Assert.False(snapshot.ScanFromString("name|" + DateTime.Now + "|x|0, 0, 1, 1"));
            Assert.Equal("kept", snapshot.SelectDisplayName);
            Assert.Equal(2, snapshot.SelectBoundIndex);
        }

        [Fact]
        public void CurveDotsAreDrawnAtTheirWidthOfThree()
        {
            var points = new Points4Bezier();
            // Points4Bezier answers null until it holds three points; the third point returns the
            // finished Bezier.
            Assert.Null(points.AddPoint(new PenData(10, 20, 0)));
            Assert.Null(points.AddPoint(new PenData(40, 20, 0)));
            Bezier curve = points.AddPoint(new PenData(70, 20, 0));

            using (var bmp = new Bitmap(80, 40))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    curve.DrawCurve(g, Pens.Black);
                }
                // The curve runs from x = 10 to 40 on y = 20; dots of width 3 cover the rows 19
                // to 21 along it.
                Assert.True(bmp.GetPixel(20, 19).GetBrightness() < 0.5f);
                Assert.True(bmp.GetPixel(20, 21).GetBrightness() < 0.5f);
                // x = 50 lies past the curve's end at 40. The third point completed the curve but
                // is not drawn by it, so this pixel stays white.
                Assert.True(bmp.GetPixel(50, 20).GetBrightness() > 0.5f);
            }
        }
    }
}
