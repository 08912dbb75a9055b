/*
 * Test form hosting the AxSigPlus control, with buttons that switch TabletState on and off, read
 * and write the event enable mask, and set or clear bit 7 of that mask. Pen down, point and up
 * events append timestamped lines to LB_Info. On pen up it lists every stroke's point count and
 * time span, and every point's X, Y, P and T values when "Show Each Point" is checked. Handlers
 * are wired in InitializeComponent, which the constructor runs. Double-clicking the list clears
 * it.
 */
using System;

namespace SollaRix
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [ComVisible(false)]
    public class SigPlusView : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel TLP;
        private AxSIGPLUSLib.AxSigPlus axSigPlus;
        private System.Windows.Forms.TableLayoutPanel TLP_BUTTONS;
        private System.Windows.Forms.Button BT_START;
        private System.Windows.Forms.Button BT_STOP;
        private System.Windows.Forms.GroupBox GB_EVENTMASK;
        private System.Windows.Forms.Button BT_EM_GET;
        private System.Windows.Forms.Button BT_EM_SET;
        private System.Windows.Forms.NumericUpDown NUD_MASK;
        private System.Windows.Forms.Button BT_AUTOFIRE_SET;
        private System.Windows.Forms.Button BT_AUTOFIRE_RESET;
        private System.Windows.Forms.ListBox LB_Info;
        private System.Windows.Forms.CheckBox RB_SHOWPOINTS;

        public SigPlusView()
        {
            this.InitializeComponent();
        }

        private void BT_START_Click(object sender, EventArgs e)
        {
            // 0x87 has bit 7 set, so enabling also sets the bit that Auto Set and Auto Reset
            // toggle.
            this.axSigPlus.TabletState = 1;
            this.axSigPlus.SetEventEnableMask(0x87);
        }

        private void BT_STOP_Click(object sender, EventArgs e)
        {
            this.axSigPlus.TabletState = 0;
        }

        private void BT_EM_SET_Click(object sender, EventArgs e)
        {
            // NUD_MASK ranges from 0 to 255, so the cast to short cannot overflow.
            this.axSigPlus.SetEventEnableMask((short)this.NUD_MASK.Value);
        }

        private void BT_EM_GET_Click(object sender, EventArgs e)
        {
            // NumericUpDown throws ArgumentOutOfRangeException when a value exceeds its Maximum of
            // 255, so a mask above 255 fails here.
            this.NUD_MASK.Value = this.axSigPlus.GetEventEnableMask();
        }

        private void BT_AUTOFIRE_RESET_Click(object sender, EventArgs e)
        {
            // Clears only bit 7 and keeps the others; a mask of 0x87 becomes 0x07.
            this.axSigPlus.SetEventEnableMask((short)(this.axSigPlus.GetEventEnableMask() & ~(1 << 7)));
        }

        private void BT_AUTOFIRE_SET_Click(object sender, EventArgs e)
        {
            // Sets only bit 7 and keeps the others; a mask of 0x07 becomes 0x87.
            this.axSigPlus.SetEventEnableMask((short)(this.axSigPlus.GetEventEnableMask() | (1 << 7)));
        }

        /// <summary>
        /// Point events are logged only while the checkbox is checked.
        /// </summary>
        private void axSigPlus_PenPoint(object sender, EventArgs e)
        {
            if (this.RB_SHOWPOINTS.Checked)
            {
                this.LB_Info.Items.Add(string.Format("PenPoint Event {0}", DateTime.Now.ToString("mm:ss.fff")));
            }
        }

        private void axSigPlus_PenUp(object sender, EventArgs e)
        {
            // Every PenUp lists all strokes the control reports, not only the latest one.
            var numStrokes = this.axSigPlus.GetNumberOfStrokes();

            this.LB_Info.Items.Add(string.Format("PenUp Event {0}", DateTime.Now.ToString("mm:ss.fff")));
            this.LB_Info.Items.Add(string.Format("  nStrokes: {0}", numStrokes));
            for (short strokeIndex = 0; strokeIndex < numStrokes; strokeIndex++)
            {
                var nPoints = this.axSigPlus.GetNumPointsForStroke(strokeIndex);
                // Skipping empty strokes keeps the last-point index nPoints-1 from becoming -1.
                if (nPoints > 0)
                {
                    // The span is the last point's T minus the first point's; T values of 120 and
                    // 450 give 330.
                    this.LB_Info.Items.Add(string.Format("  Stroke ({0}) has {1} points. Span: {2} ms", strokeIndex, nPoints, this.axSigPlus.GetPointTValue(strokeIndex, (short)(nPoints-1)) - this.axSigPlus.GetPointTValue(strokeIndex, 0)));
                    if (this.RB_SHOWPOINTS.Checked)
                    {
                        for (short pointIndex = 0; pointIndex < nPoints; pointIndex++)
                        {
                            this.LB_Info.Items.Add(string.Format("  X:{0}; Y:{1}; P:{2}; T:{3}", this.axSigPlus.GetPointXValue(strokeIndex, pointIndex), this.axSigPlus.GetPointYValue(strokeIndex, pointIndex), this.axSigPlus.GetPointPValue(strokeIndex, pointIndex), this.axSigPlus.GetPointTValue(strokeIndex, pointIndex)));
                        }
                    }
                }
            }
        }

        private void axSigPlus_PenDown(object sender, EventArgs e)
        {
            this.LB_Info.Items.Add(string.Format("PenDown Event {0}", DateTime.Now.ToString("mm:ss.fff")));
        }

        private void LB_Info_DoubleClick(object sender, EventArgs e)
        {
            this.LB_Info.Items.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the control takes 80% of the height and the button row 20%. It loads
        /// the control's OcxState from resources and wires the click, double-click and pen event
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SigPlusView));
            this.TLP = new System.Windows.Forms.TableLayoutPanel();
            this.TLP_BUTTONS = new System.Windows.Forms.TableLayoutPanel();
            this.BT_START = new System.Windows.Forms.Button();
            this.BT_STOP = new System.Windows.Forms.Button();
            this.GB_EVENTMASK = new System.Windows.Forms.GroupBox();
            this.BT_AUTOFIRE_SET = new System.Windows.Forms.Button();
            this.BT_AUTOFIRE_RESET = new System.Windows.Forms.Button();
            this.BT_EM_GET = new System.Windows.Forms.Button();
            this.BT_EM_SET = new System.Windows.Forms.Button();
            this.NUD_MASK = new System.Windows.Forms.NumericUpDown();
            this.LB_Info = new System.Windows.Forms.ListBox();
            this.axSigPlus = new AxSIGPLUSLib.AxSigPlus();
            this.RB_SHOWPOINTS = new System.Windows.Forms.CheckBox();
            this.TLP.SuspendLayout();
            this.TLP_BUTTONS.SuspendLayout();
            this.GB_EVENTMASK.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NUD_MASK)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axSigPlus)).BeginInit();
            this.SuspendLayout();
            // 
            // TLP
            // 
            this.TLP.ColumnCount = 1;
            this.TLP.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TLP.Controls.Add(this.axSigPlus, 0, 0);
            this.TLP.Controls.Add(this.TLP_BUTTONS, 0, 1);
            this.TLP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TLP.Location = new System.Drawing.Point(0, 0);
            this.TLP.Name = "TLP";
            this.TLP.RowCount = 2;
            this.TLP.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80F));
            this.TLP.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP.Size = new System.Drawing.Size(668, 436);
            this.TLP.TabIndex = 0;
            // 
            // TLP_BUTTONS
            // 
            this.TLP_BUTTONS.ColumnCount = 5;
            this.TLP_BUTTONS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP_BUTTONS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP_BUTTONS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP_BUTTONS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP_BUTTONS.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.TLP_BUTTONS.Controls.Add(this.BT_START, 0, 0);
            this.TLP_BUTTONS.Controls.Add(this.BT_STOP, 1, 0);
            this.TLP_BUTTONS.Controls.Add(this.GB_EVENTMASK, 2, 0);
            this.TLP_BUTTONS.Controls.Add(this.LB_Info, 3, 0);
            this.TLP_BUTTONS.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TLP_BUTTONS.Location = new System.Drawing.Point(3, 351);
            this.TLP_BUTTONS.Name = "TLP_BUTTONS";
            this.TLP_BUTTONS.RowCount = 1;
            this.TLP_BUTTONS.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.TLP_BUTTONS.Size = new System.Drawing.Size(662, 82);
            this.TLP_BUTTONS.TabIndex = 1;
            // 
            // BT_START
            // 
            this.BT_START.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BT_START.Location = new System.Drawing.Point(3, 3);
            this.BT_START.Name = "BT_START";
            this.BT_START.Size = new System.Drawing.Size(126, 76);
            this.BT_START.TabIndex = 0;
            this.BT_START.Text = "Enable";
            this.BT_START.UseVisualStyleBackColor = true;
            this.BT_START.Click += new System.EventHandler(this.BT_START_Click);
            // 
            // BT_STOP
            // 
            this.BT_STOP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BT_STOP.Location = new System.Drawing.Point(135, 3);
            this.BT_STOP.Name = "BT_STOP";
            this.BT_STOP.Size = new System.Drawing.Size(126, 76);
            this.BT_STOP.TabIndex = 1;
            this.BT_STOP.Text = "Disable";
            this.BT_STOP.UseVisualStyleBackColor = true;
            this.BT_STOP.Click += new System.EventHandler(this.BT_STOP_Click);
            // 
            // GB_EVENTMASK
            // 
            this.GB_EVENTMASK.Controls.Add(this.RB_SHOWPOINTS);
            this.GB_EVENTMASK.Controls.Add(this.BT_AUTOFIRE_SET);
            this.GB_EVENTMASK.Controls.Add(this.BT_AUTOFIRE_RESET);
            this.GB_EVENTMASK.Controls.Add(this.BT_EM_GET);
            this.GB_EVENTMASK.Controls.Add(this.BT_EM_SET);
            this.GB_EVENTMASK.Controls.Add(this.NUD_MASK);
            this.GB_EVENTMASK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GB_EVENTMASK.Location = new System.Drawing.Point(267, 3);
            this.GB_EVENTMASK.Name = "GB_EVENTMASK";
            this.GB_EVENTMASK.Size = new System.Drawing.Size(126, 76);
            this.GB_EVENTMASK.TabIndex = 5;
            this.GB_EVENTMASK.TabStop = false;
            this.GB_EVENTMASK.Text = "Event Mask";
            // 
            // BT_AUTOFIRE_SET
            // 
            this.BT_AUTOFIRE_SET.Location = new System.Drawing.Point(71, 34);
            this.BT_AUTOFIRE_SET.Name = "BT_AUTOFIRE_SET";
            this.BT_AUTOFIRE_SET.Size = new System.Drawing.Size(56, 20);
            this.BT_AUTOFIRE_SET.TabIndex = 4;
            this.BT_AUTOFIRE_SET.Text = "Auto Set";
            this.BT_AUTOFIRE_SET.UseVisualStyleBackColor = true;
            this.BT_AUTOFIRE_SET.Click += new System.EventHandler(this.BT_AUTOFIRE_SET_Click);
            // 
            // BT_AUTOFIRE_RESET
            // 
            this.BT_AUTOFIRE_RESET.Location = new System.Drawing.Point(0, 34);
            this.BT_AUTOFIRE_RESET.Name = "BT_AUTOFIRE_RESET";
            this.BT_AUTOFIRE_RESET.Size = new System.Drawing.Size(71, 20);
            this.BT_AUTOFIRE_RESET.TabIndex = 3;
            this.BT_AUTOFIRE_RESET.Text = "Auto Reset";
            this.BT_AUTOFIRE_RESET.UseVisualStyleBackColor = true;
            this.BT_AUTOFIRE_RESET.Click += new System.EventHandler(this.BT_AUTOFIRE_RESET_Click);
            // 
            // BT_EM_GET
            // 
            this.BT_EM_GET.Location = new System.Drawing.Point(87, 14);
            this.BT_EM_GET.Name = "BT_EM_GET";
            this.BT_EM_GET.Size = new System.Drawing.Size(34, 19);
            this.BT_EM_GET.TabIndex = 2;
            this.BT_EM_GET.Text = "Get";
            this.BT_EM_GET.UseVisualStyleBackColor = true;
            this.BT_EM_GET.Click += new System.EventHandler(this.BT_EM_GET_Click);
            // 
            // BT_EM_SET
            // 
            this.BT_EM_SET.Location = new System.Drawing.Point(51, 14);
            this.BT_EM_SET.Name = "BT_EM_SET";
            this.BT_EM_SET.Size = new System.Drawing.Size(37, 20);
            this.BT_EM_SET.TabIndex = 1;
            this.BT_EM_SET.Text = "Set";
            this.BT_EM_SET.UseVisualStyleBackColor = true;
            this.BT_EM_SET.Click += new System.EventHandler(this.BT_EM_SET_Click);
            // 
            // NUD_MASK
            // 
            this.NUD_MASK.Location = new System.Drawing.Point(1, 14);
            this.NUD_MASK.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.NUD_MASK.Name = "NUD_MASK";
            this.NUD_MASK.Size = new System.Drawing.Size(47, 20);
            this.NUD_MASK.TabIndex = 0;
            // 
            // LB_Info
            // 
            this.TLP_BUTTONS.SetColumnSpan(this.LB_Info, 2);
            this.LB_Info.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LB_Info.FormattingEnabled = true;
            this.LB_Info.Location = new System.Drawing.Point(399, 3);
            this.LB_Info.Name = "LB_Info";
            this.LB_Info.Size = new System.Drawing.Size(260, 76);
            this.LB_Info.TabIndex = 6;
            this.LB_Info.DoubleClick += new System.EventHandler(this.LB_Info_DoubleClick);
            // 
            // axSigPlus
            // 
            this.axSigPlus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axSigPlus.Enabled = true;
            this.axSigPlus.Location = new System.Drawing.Point(3, 3);
            this.axSigPlus.Name = "axSigPlus";
            this.axSigPlus.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axSigPlus.OcxState")));
            this.axSigPlus.Size = new System.Drawing.Size(662, 342);
            this.axSigPlus.TabIndex = 0;
            this.axSigPlus.PenDown += new System.EventHandler(this.axSigPlus_PenDown);
            this.axSigPlus.PenUp += new System.EventHandler(this.axSigPlus_PenUp);
            this.axSigPlus.PenPoint += new System.EventHandler(this.axSigPlus_PenPoint);
            // 
            // RB_SHOWPOINTS
            // 
            this.RB_SHOWPOINTS.AutoSize = true;
            this.RB_SHOWPOINTS.Location = new System.Drawing.Point(3, 53);
            this.RB_SHOWPOINTS.Name = "RB_SHOWPOINTS";
            this.RB_SHOWPOINTS.Size = new System.Drawing.Size(107, 17);
            this.RB_SHOWPOINTS.TabIndex = 5;
            this.RB_SHOWPOINTS.TabStop = true;
            this.RB_SHOWPOINTS.Text = "Show Each Point";
            this.RB_SHOWPOINTS.UseVisualStyleBackColor = true;
            // 
            // SigPlusView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(668, 436);
            this.Controls.Add(this.TLP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SigPlusView";
            this.Text = "SigPlusView";
            this.TLP.ResumeLayout(false);
            this.TLP_BUTTONS.ResumeLayout(false);
            this.GB_EVENTMASK.ResumeLayout(false);
            this.GB_EVENTMASK.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NUD_MASK)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axSigPlus)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
