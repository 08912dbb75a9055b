// Stand-in for the SigPlus ActiveX control (AxSIGPLUSLib.AxSigPlus), the signature capture
// control of the pad maker: there is no COM here. A plain Windows Forms control with the members
// the plug-in calls. (Skeleton: behaviour comes with the SigPlus stand-in issue.)
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSIGPLUSLib
{
    public class AxSigPlus : Control, ISupportInitialize
    {
        public event EventHandler PenDown;
        public event EventHandler PenUp;
        public event EventHandler PenPoint;

        public AxHost.State OcxState { get; set; }
        public short TabletState { get; set; }
        public short TabletType { get; set; }
        public string Annotate { get; set; }
        public string TimeStamp { get; set; }
        public bool ImageTimeStamp { get; set; }
        public bool DisplayTimeStamp { get; set; }
        public bool ImageAnnotate { get; set; }
        public bool DisplayAnnotate { get; set; }
        public string KeyString { get; set; }
        public short EncryptionMode { get; set; }
        public short SigCompressionMode { get; set; }
        public string SigString { get; set; }
        public short ImageXSize { get; set; }
        public short ImageYSize { get; set; }
        public short ImageFileFormat { get; set; }
        public short ImagePenWidth { get; set; }
        public short JustifyMode { get; set; }
        public short JustifyX { get; set; }
        public short JustifyY { get; set; }
        public int TabletLogicalXSize { get { return 0; } }
        public int TabletLogicalYSize { get { return 0; } }

        public void BeginInit() { }
        public void EndInit() { }
        public void SetLCDType(short lcdType) { }
        public void SetEventEnableMask(short mask) { }
        public short GetEventEnableMask() { return 0; }
        public void ClearTablet() { }
        public int GetNumberOfStrokes() { return 0; }
        public int GetNumPointsForStroke(short stroke) { return 0; }
        public int GetPointXValue(short stroke, short point) { return 0; }
        public int GetPointYValue(short stroke, short point) { return 0; }
        public int GetPointPValue(short stroke, short point) { return 0; }
        public int GetPointTValue(short stroke, short point) { return 0; }
        public int NumberOfTabletPoints() { return 0; }
        public void SetKey(ref string key) { }
        public bool ImportSigFile(string path) { return false; }
        public bool ExportSigFile(string path) { return false; }
        public string GetSigReceiptAscii() { return ""; }
        public string GetSigPlusVersionString() { return "1.0.0"; }
        public void SetEnableColor(short enable) { }
        public bool SetBackground(string path, short mode) { return false; }
        public bool SetBackgroundHandle(int handle, short mode) { return false; }
        public bool WriteImageFile(string path) { return false; }
        public bool BitMapBufferWrite() { return false; }
        public object GetBitmapBufferBytes() { return new byte[0]; }
        public void BitMapBufferClose() { }
        public void DisableMessageBoxes(short disable) { }
    }
}
