// Stand-in for the SigPlus ActiveX control (AxSIGPLUSLib.AxSigPlus), the signature capture
// control of the pad maker: there is no COM here. A plain Windows Forms control with the members
// the plug-in calls, doing their work itself in its own way (not the maker's formats):
// - while TabletState is on, the mouse on the control is the pen (on the GemView the pen drives
//   the pointer): left button down starts a stroke, moves add points, button up ends it; points
//   are in tablet units of 410 per inch of the screen, pressure is PenPressure, T is milliseconds
//   since the signature's first pen-down; ink is drawn as the pen moves;
// - PenDown, PenUp and PenPoint are raised when their bit (0x1, 0x2, 0x4) is in the event mask;
//   the AutoFire bit 0x80 is kept and read back, with no effect here;
// - SigString is the strokes as text, "SIG1;" then strokes split by ';', points by ' ', and
//   x,y,p,t per point; with EncryptionMode non-zero it is "SIGX1:" + Base64 of IV, AES-128-CBC
//   ciphertext and HMAC-SHA256, under the 16-byte key of KeyString (32 hex digits, fewer are
//   zero-padded: "0000000000000000" is the zero key) or SetKey (SHA-256 of the text); the setter
//   reads clear text in any mode and sealed text only under the key it was sealed with;
// - images are rendered by System.Drawing (AxSigPlus.Image.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace AxSIGPLUSLib
{
    public partial class AxSigPlus : Control, ISupportInitialize
    {
        public const int TabletUnitsPerInch = 410;
        public const int PenPressure = 128;
        private const short MaskPenDown = 0x1, MaskPenUp = 0x2, MaskPenPoint = 0x4;
        private const string ClearPrefix = "SIG1;", SealedPrefix = "SIGX1:";

        public event EventHandler PenDown;
        public event EventHandler PenUp;
        public event EventHandler PenPoint;

        private struct SigPoint { public int X, Y, P, T; }

        private readonly List<List<SigPoint>> strokes = new List<List<SigPoint>>();
        private List<SigPoint> stroke;              // the stroke being drawn; null while the pen is up
        private readonly Stopwatch clock = new Stopwatch();
        private int clockOffset;                    // T of the clock's start, after loaded strokes
        private short tabletState, eventMask;
        private byte[] key = new byte[16];
        private float dpiX = 96, dpiY = 96;

        public AxSigPlus()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ForeColor = Color.Black;
            ImagePenWidth = 1;
        }

        public AxHost.State OcxState { get; set; }
        public short TabletType { get; set; }
        public short EncryptionMode { get; set; }
        public short SigCompressionMode { get; set; }

        /// <summary>0 is off (the pen is ignored); any other value is on.</summary>
        public short TabletState
        {
            get { return tabletState; }
            set
            {
                if (value == 0)
                    EndStroke();
                tabletState = value;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
        /// <summary>No pad LCD here: nothing to set.</summary>
        public void SetLCDType(short lcdType) { }
        /// <summary>The stand-in shows no message boxes: nothing to disable.</summary>
        public void DisableMessageBoxes(short disable) { }
        public string GetSigPlusVersionString() { return "1.0.0"; }
        public void SetEventEnableMask(short mask) { eventMask = mask; }
        public short GetEventEnableMask() { return eventMask; }

        #region Pen

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            using (Graphics g = CreateGraphics())
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (tabletState == 0 || e.Button != MouseButtons.Left || stroke != null)
                return;
            if (!clock.IsRunning)
            {
                clockOffset = strokes.Count == 0 ? 0 : strokes.SelectMany(s => s).Select(p => p.T).DefaultIfEmpty(-1).Max() + 1;
                clock.Restart();
            }
            Capture = true;
            stroke = new List<SigPoint>();
            strokes.Add(stroke);
            Raise(PenDown, MaskPenDown);
            AddPoint(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (stroke != null)
                AddPoint(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (stroke == null || e.Button != MouseButtons.Left)
                return;
            AddPoint(e.Location);
            EndStroke();
            Raise(PenUp, MaskPenUp);
        }

        private void EndStroke()
        {
            if (stroke != null)
            {
                stroke = null;
                Capture = false;
            }
        }

        private void AddPoint(Point at)
        {
            var p = new SigPoint
            {
                X = ToTablet(Math.Max(0, Math.Min(at.X, ClientSize.Width - 1)), dpiX),
                Y = ToTablet(Math.Max(0, Math.Min(at.Y, ClientSize.Height - 1)), dpiY),
                P = PenPressure,
                T = clockOffset + (int)clock.ElapsedMilliseconds,
            };
            SigPoint last = stroke.Count > 0 ? stroke[stroke.Count - 1] : p;
            if (stroke.Count > 0 && last.X == p.X && last.Y == p.Y)
                return;
            stroke.Add(p);
            PointF a = ToScreen(last), b = ToScreen(p);
            var dirty = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
            dirty.Inflate(DisplayPenWidth + 2, DisplayPenWidth + 2);
            Invalidate(Rectangle.Round(dirty));
            Raise(PenPoint, MaskPenPoint);
        }

        private void Raise(EventHandler handler, short bit)
        {
            if ((eventMask & bit) != 0)
                handler?.Invoke(this, EventArgs.Empty);
        }

        private static int ToTablet(int pixels, float dpi)
        {
            return (int)Math.Round(pixels * TabletUnitsPerInch / dpi);
        }

        private PointF ToScreen(SigPoint p)
        {
            return new PointF(p.X * dpiX / TabletUnitsPerInch, p.Y * dpiY / TabletUnitsPerInch);
        }

        #endregion

        #region Strokes

        public void ClearTablet()
        {
            EndStroke();
            strokes.Clear();
            clock.Reset();
            Invalidate();
        }

        public int GetNumberOfStrokes() { return strokes.Count; }
        public int GetNumPointsForStroke(short stroke) { return stroke >= 0 && stroke < strokes.Count ? strokes[stroke].Count : 0; }
        public int GetPointXValue(short stroke, short point) { return PointAt(stroke, point).X; }
        public int GetPointYValue(short stroke, short point) { return PointAt(stroke, point).Y; }
        public int GetPointPValue(short stroke, short point) { return PointAt(stroke, point).P; }
        public int GetPointTValue(short stroke, short point) { return PointAt(stroke, point).T; }
        public int NumberOfTabletPoints() { return strokes.Sum(s => s.Count); }

        private SigPoint PointAt(short s, short p)
        {
            return s >= 0 && s < strokes.Count && p >= 0 && p < strokes[s].Count ? strokes[s][p] : default(SigPoint);
        }

        #endregion

        #region Signature text, keys and files

        /// <summary>The key as 32 hex digits; a shorter value is padded with zeros.</summary>
        public string KeyString
        {
            get { return string.Concat(key.Select(b => b.ToString("X2"))); }
            set
            {
                string hex = (value ?? "").PadRight(32, '0');
                if (hex.Length > 32 || !hex.All(Uri.IsHexDigit))
                    throw new ArgumentException("KeyString takes up to 32 hex digits.", nameof(value));
                key = Enumerable.Range(0, 16).Select(i => byte.Parse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier)).ToArray();
            }
        }

        /// <summary>Sets the key to the first 16 bytes of the SHA-256 of the text.</summary>
        public void SetKey(ref string keyText)
        {
            using (var sha = SHA256.Create())
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyText ?? "")).Take(16).ToArray();
        }

        /// <summary>
        /// The strokes as text, sealed under the key when EncryptionMode is not 0; "" without
        /// points. Setting it replaces the strokes, reading clear text as is and sealed text
        /// under the current key; text sealed under another key, or not this format, leaves none.
        /// </summary>
        public string SigString
        {
            get
            {
                string text = ClearText();
                return text.Length == 0 || EncryptionMode == 0 ? text : Seal(text);
            }
            set { LoadSigText(value); }
        }

        public bool ExportSigFile(string path)
        {
            try
            {
                File.WriteAllText(path, SigString);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }

        public bool ImportSigFile(string path)
        {
            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
            return LoadSigText(text);
        }

        /// <summary>16 hex digits of the SHA-256 of the clear signature text; "" without points.</summary>
        public string GetSigReceiptAscii()
        {
            string text = ClearText();
            if (text.Length == 0)
                return "";
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Take(8).Select(b => b.ToString("X2")));
        }

        private string ClearText()
        {
            if (NumberOfTabletPoints() == 0)
                return "";
            return ClearPrefix + string.Join(";", strokes.Select(s => string.Join(" ", s.Select(p =>
                string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", p.X, p.Y, p.P, p.T)))));
        }

        private bool LoadSigText(string value)
        {
            ClearTablet();
            string text = value ?? "";
            if (text.StartsWith(SealedPrefix, StringComparison.Ordinal))
                text = Unseal(text);
            if (text == null || (text.Length > 0 && !text.StartsWith(ClearPrefix, StringComparison.Ordinal)))
                return false;
            var read = new List<List<SigPoint>>();
            foreach (string s in text.Length == 0 ? new string[0] : text.Substring(ClearPrefix.Length).Split(';'))
            {
                var points = new List<SigPoint>();
                foreach (string p in s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] f = p.Split(',');
                    var v = new int[4];
                    if (f.Length != 4 || !Enumerable.Range(0, 4).All(i => int.TryParse(f[i], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out v[i])))
                        return false;
                    points.Add(new SigPoint { X = v[0], Y = v[1], P = v[2], T = v[3] });
                }
                if (points.Count > 0)
                    read.Add(points);
            }
            strokes.AddRange(read);
            Invalidate();
            return true;
        }

        private byte[] SubKey(string purpose, int length)
        {
            using (var hmac = new HMACSHA256(key))
                return hmac.ComputeHash(Encoding.ASCII.GetBytes(purpose)).Take(length).ToArray();
        }

        private byte[] Mac(byte[] data)
        {
            using (var hmac = new HMACSHA256(SubKey("mac", 32)))
                return hmac.ComputeHash(data);
        }

        private string Seal(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SubKey("enc", 16);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] body;
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    body = enc.TransformFinalBlock(plain, 0, plain.Length);
                byte[] data = aes.IV.Concat(body).ToArray();
                return SealedPrefix + Convert.ToBase64String(data.Concat(Mac(data)).ToArray());
            }
        }

        /// <summary>The clear text of sealed text, or null when it was not sealed under this key.</summary>
        private string Unseal(string text)
        {
            byte[] all;
            try { all = Convert.FromBase64String(text.Substring(SealedPrefix.Length)); }
            catch (FormatException) { return null; }
            if (all.Length < 16 + 16 + 32)
                return null;
            byte[] data = all.Take(all.Length - 32).ToArray();
            if (!Mac(data).SequenceEqual(all.Skip(data.Length)))
                return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = SubKey("enc", 16);
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        #endregion
    }
}
