// Stand-in for the host applications' COM contract EESigInterfaces (a type library that ships with the
// e-signature host, not with this plug-in). Declarations only: the host implements ISigHost, the
// device classes implement ISigDevice.
using System.Runtime.InteropServices;

namespace EESigInterfaces
{
    /// <summary>
    /// Unlike the three EEESigInterfaces8x contracts, _ISigHost here also declares DoCommand, which
    /// is the one path by which a device can send SUPPORTSSCROLLING and SCROLL commands to
    /// Host2018.
    /// </summary>
    public enum EDSigDataTypeEnum
    {
        RawSigData = 1,
        SigDataLocation = 2,
        RawSigImage = 3,
        ImageLocation = 4,
        ShortKey = 5,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ESignatureDisplayContent
    {
        public string Text;
        public string ImageLocation;
    }

    public interface _ISigHost
    {
        int BaseESignatureWindowHandle { get; }
        bool NextEnabled { get; }
        bool PreviousEnabled { get; }
        void ClosingDisplay(bool saveData);
        void NewDataNotification();
        void PreviousSignature();
        void NextSignature();
        void ClearCurrent();
        object DoCommand(string functionName, object attachment1, object attachment2, object attachment3);
    }

    public interface ISigHost : _ISigHost
    {
    }

    public interface _ISigDevice
    {
        bool Initialize(ISigHost signatureHost);
        bool DetectDevice();
        string GetImage(int imageXSize, int imageYSize);
        bool NewDataCheck();
        bool SaveSigData(string sigPath, string documentHash);
        string GetSigData(ref EDSigDataTypeEnum dataType, int imageXSize, int imageYSize);
        bool SetSigData(EDSigDataTypeEnum dataType, string data, string documentHash);
        void Terminate();
        void ClearPadDisplay();
        bool AcceptsDisplayContent();
        void set_DisplayContent(ref ESignatureDisplayContent val);
        bool Display();
        void Hide();
        string Annotation { set; }
        string TimeStamp { get; set; }
        void DisableCapture();
        bool ActivelySigning { get; }
        object DoCommand(string functionName, object attachment1, object attachment2, object attachment3);
    }

    public interface ISigDevice : _ISigDevice
    {
    }
}
