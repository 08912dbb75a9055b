namespace SigToolESIDeviceGV
{
    internal partial class SigningConsole
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.tlp = new System.Windows.Forms.TableLayoutPanel();
            this.pan_buttons = new System.Windows.Forms.Panel();
            this.btn_Quit = new System.Windows.Forms.Button();
            this.btn_accept = new System.Windows.Forms.Button();
            this.btn_clear = new System.Windows.Forms.Button();
            this.btn_next = new System.Windows.Forms.Button();
            this.btn_prev = new System.Windows.Forms.Button();
            this.pic_signature = new System.Windows.Forms.PictureBox();
            this.tlp.SuspendLayout();
            this.pan_buttons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_signature)).BeginInit();
            this.SuspendLayout();
            // 
            // tlp
            // 
            this.tlp.ColumnCount = 1;
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp.Controls.Add(this.pan_buttons, 0, 1);
            this.tlp.Controls.Add(this.pic_signature, 0, 0);
            this.tlp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlp.Location = new System.Drawing.Point(0, 0);
            this.tlp.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tlp.Name = "tlp";
            this.tlp.RowCount = 2;
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 87.95621F));
            this.tlp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 12.0438F));
            this.tlp.Size = new System.Drawing.Size(856, 414);
            this.tlp.TabIndex = 0;
            // 
            // pan_buttons
            // 
            this.pan_buttons.Controls.Add(this.btn_Quit);
            this.pan_buttons.Controls.Add(this.btn_accept);
            this.pan_buttons.Controls.Add(this.btn_clear);
            this.pan_buttons.Controls.Add(this.btn_next);
            this.pan_buttons.Controls.Add(this.btn_prev);
            this.pan_buttons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pan_buttons.Location = new System.Drawing.Point(4, 369);
            this.pan_buttons.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pan_buttons.Name = "pan_buttons";
            this.pan_buttons.Size = new System.Drawing.Size(848, 40);
            this.pan_buttons.TabIndex = 0;
            // 
            // btn_Quit
            // 
            this.btn_Quit.Location = new System.Drawing.Point(656, 5);
            this.btn_Quit.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_Quit.Name = "btn_Quit";
            this.btn_Quit.Size = new System.Drawing.Size(104, 35);
            this.btn_Quit.TabIndex = 4;
            this.btn_Quit.Text = "X";
            this.btn_Quit.UseVisualStyleBackColor = true;
            this.btn_Quit.Click += new System.EventHandler(this.btn_Quit_Click);
            // 
            // btn_accept
            // 
            this.btn_accept.Enabled = false;
            this.btn_accept.Location = new System.Drawing.Point(514, 5);
            this.btn_accept.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_accept.Name = "btn_accept";
            this.btn_accept.Size = new System.Drawing.Size(112, 35);
            this.btn_accept.TabIndex = 3;
            this.btn_accept.Text = "Accept";
            this.btn_accept.UseVisualStyleBackColor = true;
            this.btn_accept.Click += new System.EventHandler(this.btn_accept_Click);
            // 
            // btn_clear
            // 
            this.btn_clear.Location = new System.Drawing.Point(380, 5);
            this.btn_clear.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_clear.Name = "btn_clear";
            this.btn_clear.Size = new System.Drawing.Size(112, 35);
            this.btn_clear.TabIndex = 2;
            this.btn_clear.Text = "Clear";
            this.btn_clear.UseVisualStyleBackColor = true;
            this.btn_clear.Click += new System.EventHandler(this.btn_clear_Click);
            // 
            // btn_next
            // 
            this.btn_next.Enabled = false;
            this.btn_next.Location = new System.Drawing.Point(240, 5);
            this.btn_next.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_next.Name = "btn_next";
            this.btn_next.Size = new System.Drawing.Size(112, 35);
            this.btn_next.TabIndex = 1;
            this.btn_next.Text = "Next";
            this.btn_next.UseVisualStyleBackColor = true;
            this.btn_next.Click += new System.EventHandler(this.btn_next_Click);
            // 
            // btn_prev
            // 
            this.btn_prev.Enabled = false;
            this.btn_prev.Location = new System.Drawing.Point(105, 5);
            this.btn_prev.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_prev.Name = "btn_prev";
            this.btn_prev.Size = new System.Drawing.Size(112, 35);
            this.btn_prev.TabIndex = 0;
            this.btn_prev.Text = "Prev.";
            this.btn_prev.UseVisualStyleBackColor = true;
            this.btn_prev.Click += new System.EventHandler(this.btn_prev_Click);
            // 
            // pic_signature
            // 
            this.pic_signature.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pic_signature.Location = new System.Drawing.Point(4, 5);
            this.pic_signature.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pic_signature.Name = "pic_signature";
            this.pic_signature.Size = new System.Drawing.Size(848, 354);
            this.pic_signature.TabIndex = 1;
            this.pic_signature.TabStop = false;
            // 
            // SigningConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(856, 414);
            this.ControlBox = false;
            this.Controls.Add(this.tlp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SigningConsole";
            this.Text = "Signing Console ( Inking Simulation)";
            this.tlp.ResumeLayout(false);
            this.pan_buttons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pic_signature)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tlp;
        private System.Windows.Forms.Panel pan_buttons;
        private System.Windows.Forms.Button btn_accept;
        private System.Windows.Forms.Button btn_clear;
        private System.Windows.Forms.Button btn_next;
        private System.Windows.Forms.Button btn_prev;
        private System.Windows.Forms.PictureBox pic_signature;
        private System.Windows.Forms.Button btn_Quit;
    }
}
