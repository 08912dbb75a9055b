using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows.Forms;
using log4net;

using SollaRix;

using DisplayOrientation = SigToolESIDeviceGV.DisplayOrientation;
using System.Security.Cryptography.X509Certificates;

namespace SigToolESIDeviceGV
{
    [global::System.Runtime.Serialization.DataContractAttribute(Name="DisplayInfo", Namespace="http://schemas.datacontract.org/2004/07/EvrinexService")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class DisplayInfo : object, System.Runtime.Serialization.IExtensibleDataObject
    {

        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private int HeightField;

        private DisplayOrientation OrientationField;

        private int WidthField;

        private int XField;

        private int YField;

        public override string ToString()
        {
            return string.Format("{{X:{0}, Y: {1}, W: {2}, H: {3}, O: {4}}}", X, Y, Width, Height, Orientation);
        }

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Height
        {
            get
            {
                return this.HeightField;
            }
            set
            {
                this.HeightField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public DisplayOrientation Orientation
        {
            get
            {
                return this.OrientationField;
            }
            set
            {
                this.OrientationField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Width
        {
            get
            {
                return this.WidthField;
            }
            set
            {
                this.WidthField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int X
        {
            get
            {
                return this.XField;
            }
            set
            {
                this.XField = value;
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Y
        {
            get
            {
                return this.YField;
            }
            set
            {
                this.YField = value;
            }
        }
    }

    static class DeviceControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static GemViewDeviceServiceClient m_client = null;

        internal static GemViewDeviceServiceClient GetProxy()
        {
            if (m_client != null)
            {
                try
                {
                    m_client.get_GemViewDeviceVID_PID();
                }
                catch (Exception)
                {
                    m_client = null;
                }
            }
            if (m_client == null)
            {
                if (WTSSessionInfo.IsWTSSession)
                {
                    WSHttpBinding binding = new WSHttpBinding();
                    binding.Security.Mode = SecurityMode.Message;
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
                    binding.Security.Message.NegotiateServiceCredential = false;
                    var remote = new EndpointAddress(
                        new Uri(string.Format(Settings.DeviceServerHttpURL, WTSSessionInfo.GetCurrentSessionClientAddress(), Settings.DeviceServerTcpPort)),
                        EndpointIdentity.CreateDnsIdentity(Settings.DeviceServerX509SubjectName)
                        );
                    m_client = new GemViewDeviceServiceClient(binding, remote);
                    m_client.ClientCredentials.ClientCertificate.SetCertificate(Settings.DeviceClientX509StoreLocation,
                        Settings.DeviceClientX509StoreName, X509FindType.FindBySubjectName, Settings.DeviceClientX509SubjectName);
                    m_client.ClientCredentials.ServiceCertificate.SetDefaultCertificate(Settings.DeviceServerX509StoreLocation, 
                        Settings.DeviceServerX509StoreName, X509FindType.FindBySubjectName, Settings.DeviceServerX509SubjectName);
                }
                else
                {
                    m_client = new GemViewDeviceServiceClient(new NetNamedPipeBinding(), 
                        new EndpointAddress(Settings.DeviceServerPipeURL));
                }
            }
            return m_client;
        }

        static internal bool GemViewPenEnableViaService
        {
            get
            {
                log.Debug("Check via WCF proxy");
                ServiceControllerStatus status = ServiceControllerStatus.Stopped;
                try
                {
                    status = GetProxy().get_GemViewServiceState();
                }
                catch (Exception ex)
                {
                    log.Debug("  Exception:  " + ex.Message);
                    status = ServiceControllerStatus.Stopped;
                }
                return status == ServiceControllerStatus.Running;
            }
            set
            {
                log.Debug("Set via WCF proxy");
                try
                {
                    GetProxy().set_GemViewServiceEnable(value);
                }
                catch (Exception ex)
                {
                    log.Debug("  Exception:  " + ex.Message);
                }
            }
        }

        static internal bool GemViewPenEnable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public static bool GemViewPenEnable4PenControl
        {
            get
            {
                bool penEnable = true;
                if (ESIConfigures.PenControlCase != PenEnableMode.AnyTime)
                    penEnable = GemViewPenEnableViaService;
                return penEnable;
            }
            set
            {
                if (ESIConfigures.PenControlCase != PenEnableMode.AnyTime)
                    GemViewPenEnableViaService = value;
            }
        }

        public static bool IsGemViewPresented()
        {
            return VC_GetGemViewDisplayInfo() != null;
        }        

        public static DisplayInfo VC_GetGemViewDisplayInfo()
        {
            DisplayInfo GV = null;
            try
            {
                GV = GetProxy().GetGemViewDisplayInfo(0);
            }
            catch (Exception ex)
            {
                log.Debug("  Exception:  " + ex.Message);
            }
            return GV;
        }

        private static Screen OverlappedArea(DisplayInfo GV)
        {
            Screen displayScreen = null;
            int maxOverlapped = 0, overlapped = 0;

            if (GV != null && GV.Width > 0 && GV.Height > 0)
            {
                log.Debug(string.Format("The original screen area info: {0}", GV));
                int intersectedWidth, intersectedHeight;
                foreach (var scr in Screen.AllScreens)
                {
                    intersectedWidth = Math.Min((GV.X + GV.Width), scr.Bounds.Right) - Math.Max(GV.X, scr.Bounds.Left);
                    intersectedHeight = Math.Min((GV.Y + GV.Height), scr.Bounds.Bottom) - Math.Max(GV.Y, scr.Bounds.Top);
                    if (intersectedWidth > 0 && intersectedHeight > 0)
                    {
                        overlapped = intersectedWidth * intersectedHeight;
                        if (overlapped > maxOverlapped)
                        {
                            maxOverlapped = overlapped;
                            displayScreen = scr;
                        }
                        log.Debug(string.Format("Overlapped screen (Bounds: {0}). area: {1}/{2}", scr.Bounds, overlapped, maxOverlapped));
                    }
                    else
                    {
                        log.Debug(string.Format("Non-overlapped screen (Bounds: {0}) ", scr.Bounds));
                    }
                }
            }
            return displayScreen;
        }

        internal static Screen GetGVScreen(ref DisplayOrientation orientation)
        {
            Screen gvScreen;
            bool bGVFound = false;
            DisplayInfo GV = VC_GetGemViewDisplayInfo();
            GemViewDisplay gvDisplay = new GemViewDisplay();

            if (GV != null)
            {
                log.Debug(string.Format("VC got the  GemView display: {0}", GV));
            }
            gvScreen = Screen.AllScreens[0];
            orientation = DisplayOrientation.Landscape;
            log.Debug(string.Format("The RESULT GVDisplay set to the default (AllScreens[0]): DeviceName={0} Bounds={1}  Orientation={2}", gvScreen.DeviceName, gvScreen.Bounds, orientation));
            if (GV != null)
            {
                Screen overlapScreen = OverlappedArea(GV);
                if (overlapScreen != null)
                {
                    gvScreen = overlapScreen;
                    orientation = GV.Orientation;
                    bGVFound = true;
                    log.Debug(string.Format("Great! The VC reproted display info mapped to local display: (DeviceName={0} Bounds={1})", gvScreen.DeviceName, gvScreen.Bounds));
                }
            }
            else
            {
                if (WTSSessionInfo.IsWTSSession)
                {
                    log.Error(string.Format("The VC doesn't report display info. Please check it"));
                }
                foreach (var display in Screen.AllScreens)
                {
                    log.Debug(string.Format("Checking display (Name: {0}; Bounds: {1}) based on GemViewDisplay object {2}", display.DeviceName, display.Bounds, gvDisplay));
                    if (display.DeviceName.Equals(gvDisplay.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        gvScreen = display;
                        orientation = (DisplayOrientation)gvDisplay.Orientation;
                        bGVFound = true;
                        if (WTSSessionInfo.IsWTSSession)
                        {
                            log.Debug(string.Format("Anyway GemViewDisplay object found the display (Name: {0}; Bounds: {1}) based on GemViewDisplay object {2}", display.DeviceName, display.Bounds, gvDisplay));
                            break;
                        }
                        log.Debug(string.Format("GREAT! Found the display (Name: {0}; Bounds: {1}) based on GemViewDisplay object {2}", display.DeviceName, display.Bounds, gvDisplay));
                        break;
                    }
                }
            }

            if (!bGVFound)
            {
                int index = 0;
                string strDump = "OOPS! Couldn't figure out the GVDisplay. The RESULT GVDisplay keeps the default one.\r\nThe Screen.AllScreens dumps below";
                foreach (var display in Screen.AllScreens)
                {
                    strDump += string.Format("\r\n    Screen.AllScreens[{0}]    DeviceName: {1}; Bounds: {2}", index++, display.DeviceName, display.Bounds);
                }
                log.Debug(strDump);
            }

            return gvScreen;
        }
    }

    [ComVisible(false)]
    [Guid("9E4DB91C-15F0-47C4-827B-0B93BD446408")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ESI2014 : ESIBase, EEESigInterfaces81.IESigDevice, EEESigInterfaces81._IESigDevice
    {
        [CLSCompliant(false)]
        public new bool Initialize(EEESigInterfaces81.IESigHost signatureHost)
        {
            return base.Initialize(signatureHost);
        }

        public new bool DetectDevice() { return base.DetectDevice(); }

        public new string GetImage(int imageXSize, int imageYSize) { return base.GetImage(imageXSize, imageYSize); }

        public new bool NewDataCheck() { return base.NewDataCheck(); }

        public new bool SaveSigData(string sigPath, string documentHash) { return base.SaveSigData(sigPath, documentHash); }

        [CLSCompliant(false)]
        public string GetSigData(ref EEESigInterfaces81.EDSigDataTypeEnum dataType, int imageXSize, int imageYSize)
        {
            return GetSigData((int)dataType, imageXSize, imageYSize);
        }

        [CLSCompliant(false)]
        public new bool SetSigData(EEESigInterfaces81.EDSigDataTypeEnum dataType, string data, string documentHash)
        {
            return base.SetSigData(dataType, data, documentHash);
        }

        public new void Terminate() { base.Terminate(); }

        public new void ClearPadDisplay() { base.ClearPadDisplay(); }

        public new bool AcceptsDisplayContent() { return base.AcceptsDisplayContent(); }

        [CLSCompliant(false)]
        public void set_DisplayContent(ref EEESigInterfaces81.ESignatureDisplayContent val)
        {
            SetDisplayContent(val);
        }

        public new bool Display() { return base.Display(); }

        public new void Hide() { base.Hide(); }

        public new string Annotation { set { base.Annotation = value; } }

        public new string TimeStamp { get { return base.TimeStamp; } set { base.TimeStamp = value; } }

        public new void DisableCapture() { base.DisableCapture(); }

        public new bool ActivelySigning { get { return base.ActivelySigning; } }

        public new object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            return base.DoCommand(functionName, attachment1, attachment2, attachment3);
        }
    }

    [ComVisible(false)]
    [Guid("369CD6B1-8ADF-4AB2-9C24-3D6EEF9235C2")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ESI2015 : ESIBase, EEESigInterfaces82.IESigDevice, EEESigInterfaces82._IESigDevice
    {
        [CLSCompliant(false)]
        public new bool Initialize(EEESigInterfaces82.IESigHost signatureHost)
        {
            return base.Initialize(signatureHost);
        }

        public new bool DetectDevice() { return base.DetectDevice(); }

        public new string GetImage(int imageXSize, int imageYSize) { return base.GetImage(imageXSize, imageYSize); }

        public new bool NewDataCheck() { return base.NewDataCheck(); }

        public new bool SaveSigData(string sigPath, string documentHash) { return base.SaveSigData(sigPath, documentHash); }

        [CLSCompliant(false)]
        public string GetSigData(ref EEESigInterfaces82.EDSigDataTypeEnum dataType, int imageXSize, int imageYSize)
        {
            return GetSigData((int)dataType, imageXSize, imageYSize);
        }

        [CLSCompliant(false)]
        public new bool SetSigData(EEESigInterfaces82.EDSigDataTypeEnum dataType, string data, string documentHash)
        {
            return base.SetSigData(dataType, data, documentHash);
        }

        public new void Terminate() { base.Terminate(); }

        public new void ClearPadDisplay() { base.ClearPadDisplay(); }

        public new bool AcceptsDisplayContent() { return base.AcceptsDisplayContent(); }

        [CLSCompliant(false)]
        public void set_DisplayContent(ref EEESigInterfaces82.ESignatureDisplayContent val)
        {
            SetDisplayContent(val);
        }

        public new bool Display() { return base.Display(); }

        public new void Hide() { base.Hide(); }

        public new string Annotation { set { base.Annotation = value; } }
        public new string TimeStamp { get { return base.TimeStamp; } set { base.TimeStamp = value; } }

        public new void DisableCapture() { base.DisableCapture(); }

        public new bool ActivelySigning { get { return base.ActivelySigning; } }

        public new object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            return base.DoCommand(functionName, attachment1, attachment2, attachment3);
        }
    }

    [ComVisible(false)]
    [Guid("F13B4F75-68BD-43F5-8F6A-15B7E71CA60B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ESI2017 : ESIBase, EEESigInterfaces83.IESigDevice, EEESigInterfaces83._IESigDevice
    {
        [CLSCompliant(false)]
        public new bool Initialize(EEESigInterfaces83.IESigHost signatureHost)
        {
            return base.Initialize(signatureHost);
        }

        public new bool DetectDevice() { return base.DetectDevice(); }

        public new string GetImage(int imageXSize, int imageYSize) { return base.GetImage(imageXSize, imageYSize); }

        public new bool NewDataCheck() { return base.NewDataCheck(); }

        public new bool SaveSigData(string sigPath, string documentHash) { return base.SaveSigData(sigPath, documentHash); }

        [CLSCompliant(false)]
        public string GetSigData(ref EEESigInterfaces83.EDSigDataTypeEnum dataType, int imageXSize, int imageYSize)
        {
            return GetSigData((int)dataType, imageXSize, imageYSize);
        }

        [CLSCompliant(false)]
        public new bool SetSigData(EEESigInterfaces83.EDSigDataTypeEnum dataType, string data, string documentHash)
        {
            return base.SetSigData(dataType, data, documentHash);
        }

        public new void Terminate() { base.Terminate(); }

        public new void ClearPadDisplay() { base.ClearPadDisplay(); }

        public new bool AcceptsDisplayContent() { return base.AcceptsDisplayContent(); }

        [CLSCompliant(false)]
        public void set_DisplayContent(ref EEESigInterfaces83.ESignatureDisplayContent val)
        {
            SetDisplayContent(val);
        }

        public new bool Display() { return base.Display(); }

        public new void Hide() { base.Hide(); }

        public new string Annotation { set { base.Annotation = value; } }
        public new string TimeStamp { get { return base.TimeStamp; } set { base.TimeStamp = value; } }

        public new void DisableCapture() { base.DisableCapture(); }

        public new bool ActivelySigning { get { return base.ActivelySigning; } }

        public new object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            return base.DoCommand(functionName, attachment1, attachment2, attachment3);
        }
    }

    /// <summary>
    /// SigToolESIDeviceGV implements the ISigDevice interface to supply the
    /// functionality required to work with Evrinex's signature tablets.
    /// </summary>
    [ComVisible(true)]
    [Guid("2B5B3DA6-1FBC-4646-A2C0-DFF22E8B2D38")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SigToolESI.SigToolESIDeviceGV")]
    public class ESI2018 : ESIBase, EESigInterfaces.ISigDevice, EESigInterfaces._ISigDevice
    {
        [CLSCompliant(false)]
        public new bool Initialize(EESigInterfaces.ISigHost signatureHost)
        {
            return base.Initialize(signatureHost);
        }

        public new bool DetectDevice() { return base.DetectDevice(); }

        public new string GetImage(int imageXSize, int imageYSize) { return base.GetImage(imageXSize, imageYSize); }

        public new bool NewDataCheck() { return base.NewDataCheck(); }

        public new bool SaveSigData(string sigPath, string documentHash) { return base.SaveSigData(sigPath, documentHash); }

        [CLSCompliant(false)]
        public string GetSigData(ref EESigInterfaces.EDSigDataTypeEnum dataType, int imageXSize, int imageYSize)
        {
            return GetSigData((int)dataType, imageXSize, imageYSize);
        }

        [CLSCompliant(false)]
        public new bool SetSigData(EESigInterfaces.EDSigDataTypeEnum dataType, string data, string documentHash)
        {
            return base.SetSigData(dataType, data, documentHash);
        }

        public new void Terminate() { base.Terminate(); }

        public new void ClearPadDisplay() { base.ClearPadDisplay(); }

        public new bool AcceptsDisplayContent() { return base.AcceptsDisplayContent(); }

        [CLSCompliant(false)]
        public void set_DisplayContent(ref EESigInterfaces.ESignatureDisplayContent val)
        {
            SetDisplayContent(val);
        }

        public new bool Display() { return base.Display(); }

        public new void Hide() { base.Hide(); }

        public new string Annotation { set { base.Annotation = value; } }
        public new string TimeStamp { get { return base.TimeStamp; } set { base.TimeStamp = value; } }

        public new void DisableCapture() { base.DisableCapture(); }

        public new bool ActivelySigning { get { return base.ActivelySigning; } }

        public new object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            return base.DoCommand(functionName, attachment1, attachment2, attachment3);
        }
    }

    class NamespaceDoc
    {
        public NamespaceDoc() { }
    }
}
