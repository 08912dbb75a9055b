/*
 * Hosts an ActiveX signature-pad control in a WinForms user control and turns each finished pen
 * stroke into a run of scaled packets for Packet subscribers. The constructor builds the control,
 * then hooks the pen-up handler and configures the pad. mStrokeIndex is shared by the pen-up
 * handler and Clear and tracks the next stroke to report. GetSignatureImage and the SigString
 * setter switch TabletState to 0 before working on the control, then put the earlier state back.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SollaRix;
using System.Runtime.InteropServices;
using AxSIGPLUSLib;

namespace SollaRix
{
	[ComVisible(false)]
	public partial class SigPlusControlGV : UserControl, ISigPlusTabletDisplay, IDisposable
	{
		public event PacketHandler Packet;

		/// <summary>
		/// Index of the next stroke to forward. Clear resets it to 0 and each pen-up moves it one
		/// past the stroke just sent.
		/// </summary>
		private int mStrokeIndex;

		private void SigPlus_PenUp(object sender, EventArgs e)
		{
			int numPlotPoints = 0;

			int strokeCount = _axSigPlus.GetNumberOfStrokes();
			// If the index is not the last stroke, it jumps to the newest one. For example, index
			// 0 with 3 strokes reports only stroke 2.
			if (mStrokeIndex + 1 != strokeCount)
			{
				mStrokeIndex = (strokeCount - 1);
			}
			numPlotPoints = _axSigPlus.GetNumPointsForStroke((short)mStrokeIndex);

			// 2540 hi dpi, 410 tablet units
			for (short j = 0; j < numPlotPoints; j++)
			{
				// Coordinates are scaled by 2540/410, so an X of 41 becomes 254. Pressure is
				// passed unscaled.
				Packet?.Invoke(this, (int)(_axSigPlus.GetPointXValue((short)mStrokeIndex, j) * 2540F / 410F), (int)(_axSigPlus.GetPointYValue((short)mStrokeIndex, j) * 2540F / 410F), _axSigPlus.GetPointPValue((short)mStrokeIndex, j));
			}

			// A packet of (-1, -1, -1) marks the end of the stroke.
			Packet?.Invoke(this, -1, -1, -1);

			mStrokeIndex = mStrokeIndex + 1;
		}

		private void SetupSigPlusOCX4GV()
		{
			this._axSigPlus.PenUp += new System.EventHandler(this.SigPlus_PenUp);

			this._axSigPlus.SetLCDType(SigToolESIDeviceGV.SigPlusOCXParameters.LCDType);

            this._axSigPlus.ImageTimeStamp = true;
			this._axSigPlus.DisplayTimeStamp = true;

			// The tablet type is applied while the tablet is off, then the tablet is switched on
			// once and back off, so construction ends with capture disabled.
			this._axSigPlus.TabletState = 0;

			SigToolESIDeviceGV.ESIBase.SetOCXTabletType(_axSigPlus);
			this._axSigPlus.TabletState = 1;

			this._axSigPlus.TabletState = 0;
		}

		public SigPlusControlGV()
		{
			InitializeComponent();

			SetupSigPlusOCX4GV();
		}

		#region ISigPlusTabletDisplay Members

		public AxSigPlus SigPlusRCW
		{
			get { return _axSigPlus; }
		}

		public void Clear()
		{
			this._axSigPlus.ClearTablet();
			this._axSigPlus.TimeStamp = "";

			mStrokeIndex = 0;
		}

		public bool SigCapture
		{
			get
			{
				return (1 == _axSigPlus.TabletState);
			}
			set
			{
				// The event mask is reapplied on every assignment, whether capture is being turned
				// on or off.
				this._axSigPlus.SetEventEnableMask((short)SigToolESIDeviceGV.SigPlusEventEnableFalgs.AutoPenUp);
				this._axSigPlus.TabletState = (short)((value) ? 1 : 0);
			}
		}

		public bool SetBackgroundImageFile(string path)
		{
			bool fValue = false;

			// Both branches call SetBackground with the path. Only an existing file turns on color
			// first.
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				_axSigPlus.SetEnableColor(1);

				fValue = _axSigPlus.SetBackground(path, 1);
			}
			else
			{
				fValue = _axSigPlus.SetBackground(path, 1);
			}

			return fValue;
		}

        public bool SetBackgroundImage(System.Drawing.Image image)
        {
            return false;
        }

		public System.Drawing.Image GetSignatureImage(int width, int height, bool bTimeStampe = true)
		{
			// Must be off tablet mode
			short currModeFlag = this._axSigPlus.TabletState;
			this._axSigPlus.TabletState = 0;

			const short IMAGE_FILE_FORMAT_LOCAL = (short)SigToolESIDeviceGV.SigPlusImageFileFormat.JPG100;
			this._axSigPlus.ImageFileFormat = IMAGE_FILE_FORMAT_LOCAL;

			// Both sizes must be positive, or the defaults are used. Given values are cast to
			// short.
			if ((width > 0) && (height > 0))
			{
                _axSigPlus.ImageXSize = (short)width;
                _axSigPlus.ImageYSize = (short)height;
			}
			else
			{
				_axSigPlus.ImageXSize = SigToolESIDeviceGV.ESIDefaults.ImageXSize;
				_axSigPlus.ImageYSize = SigToolESIDeviceGV.ESIDefaults.ImageYSize;
            }

			_axSigPlus.SetEnableColor(1);

			_axSigPlus.ImagePenWidth = 2;


			if (bTimeStampe)
			{
				this._axSigPlus.TimeStamp = DateTime.Now.ToString();
			}
			else
			{
                this._axSigPlus.TimeStamp = "";
            }

			// The image is written to the control's buffer, decoded from a copy of its bytes, and
			// the buffer is then closed.
			_axSigPlus.BitMapBufferWrite();

			System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream((byte[])_axSigPlus.GetBitmapBufferBytes()));

			_axSigPlus.BitMapBufferClose();

			if (currModeFlag != _axSigPlus.TabletState)
			{
				_axSigPlus.TabletState = currModeFlag;
			}

			return image;
		}

		public string SigString
		{
			get
			{
				return _axSigPlus.SigString;
			}
			set
			{
				short fCurrTabletMode = this._axSigPlus.TabletState;

				this._axSigPlus.TabletState = 0;
				_axSigPlus.SigString = value;
				this._axSigPlus.TabletState = 1;

				// The state is forced to 1, so this restores whatever mode was active before the
				// assignment.
				if (fCurrTabletMode != _axSigPlus.TabletState)
				{
					_axSigPlus.TabletState = fCurrTabletMode;
				}
			}
		}
		#endregion

		#region IDispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		~SigPlusControlGV()
		{
			Dispose(false);
		}
		#endregion
	}
}
