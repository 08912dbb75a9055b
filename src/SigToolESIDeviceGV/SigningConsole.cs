/*
 * Mirrors pen input from a signature pad onto a desktop picture box and passes button presses on
 * to listeners. The constructor builds a GemViewTopView over the device screen and subscribes to
 * its packet, stroke and button events. HandlePoint scales each point into picture-box pixels,
 * draws a line from the previous point and queues it, while a (-1,-1,-1) packet marks pen release.
 * Buttons on either form run the same click handlers, which raise ButtonClickedEvent; all but
 * Previous then call Reset to clear the queue, picture and ink.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using SollaRix;

namespace SigToolESIDeviceGV
{
    internal partial class SigningConsole : Form
    {
        /// <summary>
        /// Points in drawing order, with (-1,-1,-1) release markers between strokes; its count
        /// decides whether Accept is enabled.
        /// </summary>
        private Queue<PenData> _penDataQueue;
        /// <summary>
        /// Size reported by the top view; while either dimension is zero or less, HandlePoint
        /// neither scales, draws nor queues points.
        /// </summary>
        private Size _signingAreaSize;
        private ESIBase _baseDevice;
        private Points4Bezier _points4Bezier;
        internal event ButtonClickedHandler ButtonClickedEvent;
        internal GemViewTopView _GvForm;

        /// <summary>
        /// Only builds the designer controls; the device, queue and top view stay null on an
        /// instance made this way.
        /// </summary>
        private SigningConsole()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This hides Form.Show rather than overriding it, so a call made through a Form reference
        /// skips the use-case check.
        /// </summary>
        public void Show()
        {
            // With no console window, the console stays hidden.
            if (ESIMode.NoConsoleWindow == ESIConfigures.UseCase)
            {
                this.Hide ();
            }
            else
            {
                base.Show();
            }
        }

        /// <summary>
        /// Routes top-view buttons to the console's own handlers with null EventArgs; unknown IDs
        /// are ignored.
        /// </summary>
        private void ProcessSigningButtonEvents(object sender, ButtonID buttonID)
        {
            switch (buttonID)
            {
                case ButtonID.Previous:
                    btn_prev_Click(sender, null);
                    break;
                case ButtonID.Next: 
                    btn_next_Click(sender, null);
                    break;
                case ButtonID.Accept:
                    btn_accept_Click(sender, null);                    
                    break;
                case ButtonID.Clear:
                    btn_clear_Click(sender, null);                    
                    break;
                case ButtonID.Quit:
                    btn_Quit_Click(sender, null);                    
                    break;           
                default:
                    break;
            }
        }
        
        public SigningConsole(ESIBase device)
        {
            InitializeComponent();

            //get Sign Area
            var gvScreen = device.GetGVScreen();
            _baseDevice = device;
            _penDataQueue = new Queue<PenData>();

            // Gemview Form Init
            _GvForm = new GemViewTopView(this);
            _GvForm.Packet += new SollaRix.PacketHandler(this.HandlePoint);
            _GvForm.Stroke += new Microsoft.Ink.InkCollectorStrokeEventHandler(this.StrokeProcess);            
            _GvForm.ButtonClickedEvent += new ButtonClickedHandler(ProcessSigningButtonEvents);

            // Puts the top view over the device screen; MinimumSize is set after the size so the
            // window cannot be shrunk below it.
            _GvForm.Width = gvScreen.Bounds.Width;
            _GvForm.Height = gvScreen.Bounds.Height;
            _GvForm.Left = gvScreen.Bounds.Left;
            _GvForm.Top = gvScreen.Bounds.Top;
            _GvForm.FormBorderStyle = FormBorderStyle.None;
            _GvForm.WindowState = FormWindowState.Maximized;
            _GvForm.MinimumSize = _GvForm.Size;
            _GvForm.TopMost = true;

            //signing area size
            _signingAreaSize = _GvForm.SigningSize;

            //Set window Title
            this.Text = String.Format("{0} Version: {1} (SigPlus Version {2})", this.GetType().Namespace, typeof(SigningConsole).Assembly.GetName().Version.ToString(), _GvForm.GetSigPlus().GetSigPlusVersionString ());

            _points4Bezier = new Points4Bezier();
        }

        public void Reset()
        {
            // Clearing the queue first makes GetPointNum return 0, so the UpdateButtons call below
            // disables Accept.
            _penDataQueue.Clear();
            pic_signature.Refresh();
            _GvForm.InkClear();

            UpdateButtons();
        }

        public void UpdateButtons()
        {
            // only update the console buttons while the console is shown.
            if (this.Visible)
            {
                // Invoke runs the update on the thread owning the form's handle and blocks until
                // it finishes, so callers on other threads can use this method.
                this.Invoke((MethodInvoker)(() =>
                {
                    btn_next.Enabled = _baseDevice.GetHostNextEnabled();
                    btn_prev.Enabled = _baseDevice.GetHostPrevEnabled();
                    btn_accept.Enabled = GetPointNum() > 0;

                    // Update the signing area size.
                    _signingAreaSize = _GvForm.SigningSize;
                }));
            }

            // The top view's buttons are refreshed even while the console is hidden.
            _GvForm.UpdateButtons ();
        }

        public void HandlePoint(object sender, int X, int Y, int P)
        {
            // Pen-release packet: ends the current stroke instead of adding a point.
            if (X == -1 && Y == -1 && P == -1)
            {
                // After 100 ms a background thread moves the cursor to the centre of the console.
                Thread th = new Thread(new ThreadStart(() =>
                {
                    Thread.Sleep(100);
                    Cursor.Position = new Point(this.Left + this.Width / 2,
                    this.Top + this.Height / 2);
                }));
                th.Start();

                //Only add the release marker if the queue holds points.
                if (_penDataQueue.Count > 0)
                {
                    PenData penData = new PenData(-1, -1, -1);
                    _penDataQueue.Enqueue(penData);
                }
                UpdateButtons();
                _points4Bezier.Reset();
            }
            else
            {
                if (_signingAreaSize.Width > 0 && _signingAreaSize.Height > 0)
                {
                    // Lines drawn through CreateGraphics are not kept, so the
                    // pic_signature.Refresh in Reset erases them.
                    using (var g = pic_signature.CreateGraphics())
                    {
                        // Resize the signature data according to the signing console image.
                        PenData penData = new PenData(
                            (int)Math.Round(Convert.ToDouble(X * g.DpiX / 2540 * pic_signature.Width / _signingAreaSize.Width)),
                            (int)Math.Round(Convert.ToDouble(Y * g.DpiY / 2540 * pic_signature.Height / _signingAreaSize.Height)),
                            0);

                        if (_penDataQueue.Count > 0)
                        {
                            var pd = _penDataQueue.LastOrDefault();

                            // No line is drawn from a release marker, so each new stroke starts
                            // unconnected.
                            if (pd.rawX != -1 || pd.rawY != -1 || pd.pressure != -1)
                            {
                                g.DrawLine(Pens.Black, pd.rawX, pd.rawY, penData.rawX, penData.rawY);
                            }
                        }
                        _penDataQueue.Enqueue(penData);
                    }
                }
            }
        }

        #region Membres

        internal ESIBase ESIHost
        {
            get { return _baseDevice; }
        }

        #endregion

        /// <summary>
        /// Has no body; top-view buttons reach the console through ProcessSigningButtonEvents
        /// instead.
        /// </summary>
        internal void ProcessGVButtonPressed(object sender, ButtonID id)
        {
        }

        /// <summary>
        /// Only recentres the cursor after each stroke, the same way HandlePoint does on pen
        /// release.
        /// </summary>
        public void StrokeProcess(object sender, Microsoft.Ink.InkCollectorStrokeEventArgs e)
        {
            Thread th = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(100);
                Cursor.Position = new Point(this.Left + this.Width / 2,
                this.Top + this.Height / 2);
            }));
            th.Start();
        }

        public int GetPointNum()
        {
            return _penDataQueue.Count;
        }

        public bool SaveImage(string filePath, int xSize, int ySize, SigPlusImageFileFormat format)
        {
            return _GvForm.SaveSignPadImage(filePath, xSize, ySize, format);
        }

        #region EventHanlders

        /// <summary>
        /// Unlike the other buttons, Previous does not call Reset, so the current points and ink
        /// stay.
        /// </summary>
        private void btn_prev_Click(object sender, EventArgs e)
        {
            UpdateButtons();
            if (ButtonClickedEvent != null)
            {
                ButtonClickedEvent(sender, ButtonID.Previous);
            }
        }

        private void btn_next_Click(object sender, EventArgs e)
        {
            UpdateButtons();
            if (ButtonClickedEvent != null)
            {
                ButtonClickedEvent(sender, ButtonID.Next);
            }

            // Reset comes after listeners are notified, so they can still read the points or save
            // the image.
            Reset();
        }

        private void btn_clear_Click(object sender, EventArgs e)
        {
            // Reset runs before notifying, so listeners already see an empty queue; focus then
            // returns to the top view for new input.
            Reset();
            if (ButtonClickedEvent != null)
            {
                ButtonClickedEvent(sender, ButtonID.Clear);
            }

            _GvForm.Focus();
        }

        private void btn_accept_Click(object sender, EventArgs e)
        {
            if (ButtonClickedEvent != null)
            {
                ButtonClickedEvent(sender, ButtonID.Accept);
            }
            Reset();
        }

        private void btn_Quit_Click(object sender, EventArgs e)
        {
            // The device is hidden before listeners are told about Quit.
            _baseDevice.Hide();
            if (ButtonClickedEvent != null)
            {
                ButtonClickedEvent(sender, ButtonID.Quit);
            }
            Reset();
        }

        #endregion

    }
}
