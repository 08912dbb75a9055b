// SigPlus stand-in, drawing: the control's own display and the signature images, rendered with
// System.Drawing. ImageFileFormat takes the codes of SigPlusImageFileFormat that the plug-in uses:
// 1 BMP, 4 JPEG at quality 100, 11 black and white TIFF (CCITT4); any other code fails.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AxSIGPLUSLib
{
    public partial class AxSigPlus
    {
        private const float DisplayPenWidth = 2;
        private string annotate = "", timeStamp = "";
        private bool displayAnnotate, displayTimeStamp, colorEnabled;
        private Image background;
        private int backgroundHandle;   // kept, never dereferenced: a GDI handle cut to 32 bits
        private byte[] bitmapBuffer;

        public string Annotate { get { return annotate; } set { annotate = value ?? ""; Invalidate(); } }
        public string TimeStamp { get { return timeStamp; } set { timeStamp = value ?? ""; Invalidate(); } }
        public bool DisplayAnnotate { get { return displayAnnotate; } set { displayAnnotate = value; Invalidate(); } }
        public bool DisplayTimeStamp { get { return displayTimeStamp; } set { displayTimeStamp = value; Invalidate(); } }
        public bool ImageAnnotate { get; set; }
        public bool ImageTimeStamp { get; set; }
        /// <summary>Image size in pixels; 0 takes the control's size.</summary>
        public short ImageXSize { get; set; }
        public short ImageYSize { get; set; }
        public short ImageFileFormat { get; set; }
        public short ImagePenWidth { get; set; }
        /// <summary>5 fits the signature's extent plus JustifyX / JustifyY (tablet units) on each
        /// side into the image; any other mode maps the control's tablet area onto it.</summary>
        public short JustifyMode { get; set; }
        public short JustifyX { get; set; }
        public short JustifyY { get; set; }
        public int TabletLogicalXSize { get { return ToTablet(ClientSize.Width, dpiX); } }
        public int TabletLogicalYSize { get { return ToTablet(ClientSize.Height, dpiY); } }

        /// <summary>Non-zero: BackColor, ForeColor ink and the background image; 0: black on white.</summary>
        public void SetEnableColor(short enable)
        {
            colorEnabled = enable != 0;
            Invalidate();
        }

        /// <summary>Loads the background image, stretched over the area whatever the mode; false,
        /// keeping the one before, when the file can't be read as an image.</summary>
        public bool SetBackground(string path, short mode)
        {
            Image image;
            try
            {
                using (Image file = Image.FromFile(path))
                    image = new Bitmap(file);
            }
            catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is OutOfMemoryException || ex is ExternalException)
            {
                return false;
            }
            background?.Dispose();
            background = image;
            backgroundHandle = 0;
            Invalidate();
            return true;
        }

        /// <summary>Keeps the handle in place of the background image without ever using it (on
        /// 64-bit Mono it is no usable pointer), so only the colours show.</summary>
        public bool SetBackgroundHandle(int handle, short mode)
        {
            background?.Dispose();
            background = null;
            backgroundHandle = handle;
            Invalidate();
            return backgroundHandle != 0;
        }

        /// <summary>False, writing nothing, without points or when the image can't be made.</summary>
        public bool WriteImageFile(string path)
        {
            var image = new MemoryStream();
            if (NumberOfTabletPoints() == 0 || !WriteImage(image))
                return false;
            try
            {
                File.WriteAllBytes(path, image.ToArray());
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        public bool BitMapBufferWrite()
        {
            var image = new MemoryStream();
            bool written = WriteImage(image);
            bitmapBuffer = written ? image.ToArray() : null;
            return written;
        }

        /// <summary>The bytes of the last BitMapBufferWrite, empty after a failure or a close.</summary>
        public object GetBitmapBufferBytes() { return (byte[])bitmapBuffer?.Clone() ?? new byte[0]; }

        public void BitMapBufferClose() { bitmapBuffer = null; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                background?.Dispose();
                background = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, ClientSize, ToScreen, DisplayPenWidth, displayAnnotate, displayTimeStamp);
            base.OnPaint(e);
        }

        private bool WriteImage(Stream to)
        {
            int width = ImageXSize > 0 ? ImageXSize : ClientSize.Width, height = ImageYSize > 0 ? ImageYSize : ClientSize.Height;
            if (width <= 0 || height <= 0)
                return false;
            using (var image = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(image))
                    Draw(g, image.Size, ImageMapping(width, height), Math.Max((short)1, ImagePenWidth), ImageAnnotate, ImageTimeStamp);
                try
                {
                    Encode(image, to);
                    return true;
                }
                catch (Exception ex) when (ex is ArgumentException || ex is ExternalException || ex is NotImplementedException || ex is NotSupportedException)
                {
                    return false;
                }
            }
        }

        private Func<SigPoint, PointF> ImageMapping(int width, int height)
        {
            var points = strokes.SelectMany(s => s).ToList();
            if (JustifyMode == 5 && points.Count > 0)
            {
                float x0 = points.Min(p => p.X) - JustifyX, x1 = points.Max(p => p.X) + JustifyX;
                float y0 = points.Min(p => p.Y) - JustifyY, y1 = points.Max(p => p.Y) + JustifyY;
                float scale = Math.Min(width / Math.Max(1, x1 - x0), height / Math.Max(1, y1 - y0));
                float dx = (width - (x1 - x0) * scale) / 2 - x0 * scale, dy = (height - (y1 - y0) * scale) / 2 - y0 * scale;
                return p => new PointF(p.X * scale + dx, p.Y * scale + dy);
            }
            float sx = width / (float)Math.Max(1, TabletLogicalXSize), sy = height / (float)Math.Max(1, TabletLogicalYSize);
            return p => new PointF(p.X * sx, p.Y * sy);
        }

        private void Draw(Graphics g, Size size, Func<SigPoint, PointF> map, float penWidth, bool withAnnotate, bool withTimeStamp)
        {
            Color ink = colorEnabled ? ForeColor : Color.Black;
            g.Clear(colorEnabled ? BackColor : Color.White);
            if (colorEnabled && background != null)
                g.DrawImage(background, new Rectangle(Point.Empty, size));
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var pen = new Pen(ink, penWidth) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            using (var brush = new SolidBrush(ink))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8f, size.Height / 24f), GraphicsUnit.Pixel))
            {
                foreach (PointF[] line in strokes.Select(s => s.Select(map).ToArray()))
                {
                    if (line.Length > 1)
                        g.DrawLines(pen, line);
                    else if (line.Length == 1)
                        g.FillEllipse(brush, line[0].X - penWidth / 2, line[0].Y - penWidth / 2, penWidth, penWidth);
                }
                if (withAnnotate && annotate.Length > 0)
                    g.DrawString(annotate, font, brush, 2, 2);
                if (withTimeStamp && timeStamp.Length > 0)
                    g.DrawString(timeStamp, font, brush, 2, size.Height - font.GetHeight(g) - 2);
            }
        }

        private void Encode(Bitmap image, Stream to)
        {
            switch (ImageFileFormat)
            {
                case 1: image.Save(to, ImageFormat.Bmp); break;
                case 4: Save(image, to, "image/jpeg", Encoder.Quality, 100); break;
                case 11:
                    // libgdiplus writes no one-bit TIFF: the black and white copy goes out at full depth.
                    using (Bitmap mono = OneBit(image))
                    using (Bitmap flat = new Bitmap(mono))
                        Save(flat, to, "image/tiff", Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                    break;
                default: throw new NotSupportedException("Unknown ImageFileFormat " + ImageFileFormat);
            }
        }

        private static void Save(Image image, Stream to, string mimeType, System.Drawing.Imaging.Encoder parameter, long value)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.MimeType == mimeType)
                                   ?? throw new NotSupportedException("No encoder for " + mimeType);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(parameter, value);
                image.Save(to, codec, parameters);
            }
        }

        /// <summary>A one-bit copy: light pixels white, dark ones black.</summary>
        private static Bitmap OneBit(Bitmap image)
        {
            var mono = new Bitmap(image.Width, image.Height, PixelFormat.Format1bppIndexed);
            BitmapData bits = mono.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            var row = new byte[bits.Stride];
            for (int y = 0; y < image.Height; y++)
            {
                Array.Clear(row, 0, row.Length);
                for (int x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).GetBrightness() >= 0.5f)
                        row[x >> 3] |= (byte)(0x80 >> (x & 7));
                Marshal.Copy(row, 0, bits.Scan0 + y * bits.Stride, row.Length);
            }
            mono.UnlockBits(bits);
            return mono;
        }
    }
}
