namespace SollaRix
{
    partial class SigPlusControlGV
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SigPlusControlGV));
            this._axSigPlus = new AxSIGPLUSLib.AxSigPlus();
            ((System.ComponentModel.ISupportInitialize)(this._axSigPlus)).BeginInit();
            this.SuspendLayout();
            // 
            // _axSigPlus
            // 
            this._axSigPlus.Dock = System.Windows.Forms.DockStyle.Fill;
            this._axSigPlus.Enabled = true;
            this._axSigPlus.Location = new System.Drawing.Point(0, 0);
            this._axSigPlus.Name = "_axSigPlus";
            this._axSigPlus.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("_axSigPlus.OcxState")));
            this._axSigPlus.Size = new System.Drawing.Size(659, 278);
            this._axSigPlus.TabIndex = 0;
            // 
            // SigPlusControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._axSigPlus);
            this.Name = "SigPlusControl";
            this.Size = new System.Drawing.Size(659, 278);
            ((System.ComponentModel.ISupportInitialize)(this._axSigPlus)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private AxSIGPLUSLib.AxSigPlus _axSigPlus;
    }
}
