// Stand-in for the host applications' COM contract EEESigInterfaces83 (a type library that ships with the
// e-signature host, not with this plug-in). Declarations only: the host implements IESigHost, the
// device classes implement IESigDevice.
using System.Runtime.InteropServices;

namespace EEESigInterfaces83
{
    /// <summary>
    /// Unlike the EESigInterfaces contract, _IESigHost here has no DoCommand, so a host reached
    /// through this IESigHost cannot be asked for commands even when its class has a DoCommand
    /// method.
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

    public interface _IESigHost
    {
        int BaseESignatureWindowHandle { get; }
        bool NextEnabled { get; }
        bool PreviousEnabled { get; }
        void ClosingDisplay(bool saveData);
        void NewDataNotification();
        void PreviousSignature();
        void NextSignature();
        void ClearCurrent();
    }

    public interface IESigHost : _IESigHost
    {
    }

    public interface _IESigDevice
    {
        bool Initialize(IESigHost signatureHost);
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

    public interface IESigDevice : _IESigDevice
    {
    }
}
