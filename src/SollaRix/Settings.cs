/*
 * Reads and writes the program's settings in the Windows registry through static properties. Every
 * getter reads through GetRegistryValue and every setter writes through _SetRegistryValue, and
 * most getters fall back to a coded default when a value is missing or does not parse.
 * Signing-view settings live under REG_ESI_PATH, which SetHyperDriveRegistryKey can redirect for
 * the rest of the process, while device-service and certificate settings live under the
 * DeviceControl key. A second part keeps a per-user table of TOTAL_DISPLAY_ENTRIES desktop
 * snapshots in the 64-bit registry view, each recording a display layout and the display chosen
 * for it. The GemViewDisplayName setter stores a choice plus a timestamp, and its getter returns
 * that choice only while the timestamp is fresh and the current layout matches a snapshot,
 * re-checking it against live screen bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Timers; 
using log4net;
using System.Runtime.InteropServices; 
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32; // for registry
namespace SollaRix
{
    /// <summary>
    /// Settings class
    /// </summary>
    internal class Settings
    {
        private const string REG_PATH = @"SOFTWARE\Evrinex Systems, Inc.\GemView";
        /// <summary>
        /// Slot values are named by appending the slot index to this name, so the snapshot table is
        /// held in DisplayName0 through DisplayName9 under DisplayConfigureRegistrykeyPath.
        /// </summary>
        private const string REG_DISPLAYNAME = @"DisplayName";
        /// <summary>
        /// Holds DateTime.Now.ToString() from the last GemViewDisplayName set; the getter reads it
        /// back with DateTime.Parse, so both sides depend on the same current culture for the text
        /// to round-trip.
        /// </summary>
        private const string REG_DISPLAYNAME_TIMESTAMP = @"DisplayNameTimestamp";

        // Settings for signature capturing 
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The registry path of the signature interface settings
        /// </summary>
        private static string REG_ESI_PATH = @"SOFTWARE\Evrinex Systems, Inc.\GemView\SigTool";

        /// <summary>
        /// Extented Signature interface mode option. To switch between UEE version and SigLib version.
        /// </summary>
        internal const string REG_ESI_MODE = "ESIMode";

        /// <summary>
        /// Font name of the display content set by ISignHost::set_DisplayContent(ESignatureDisplayContent pVal)
        /// </summary>
        internal const string REG_ESI_DISPLAYCONTENT_FONTNAME = "DisplayContentFontName";

        /// <summary>
        /// Font ForeColor of the display content set by ISignHost::set_DisplayContent(ESignatureDisplayContent pVal)
        /// </summary>
        internal const string REG_ESI_DISPLAYCONTENT_FORECOLOR = "DisplayContentForeColor";

        /// <summary>
        /// Font BackColor of the display content set by ISignHost::set_DisplayContent(ESignatureDisplayContent pVal)
        /// </summary>
        internal const string REG_ESI_DISPLAYCONTENT_BACKCOLOR = "DisplayContentBackColor";

        /// <summary>
        /// Alignment of the display content set by ISignHost::set_DisplayContent(ESignatureDisplayContent pVal)
        /// </summary>
        internal const string REG_ESI_DISPLAYCONTENT_ALIGN = "DisplayContentAlign";

        /// <summary>
        /// Signature capture background color. Default is SystemColors::Window. 
        /// </summary>
        internal const string REG_ESI_BACKGROUND_COLOR = "BackgroundColor";

        /// <summary>
        /// Signature capture background immage file. Default is empty, no background image.
        /// </summary>
        internal const string REG_ESI_BACKGROUND_IMAGEFILE = "BackgroundImageFile";
        /// <summary>
        /// Signature capture watermark color.
        /// </summary>
        internal const string REG_ESI_WATERMARK_COLOR = "WatermarkColor";

        /// <summary>
        /// bitmap or jpeg
        /// </summary>
        internal const string REG_ESI_SIGNATURE_IMAGEFORMAT = "SignatureImageFormat";
        /// <summary>
        /// Whether the Prev and Next buttons are available in the signing area
        /// </summary>
        internal const string REG_ESI_ENABLE_PREV_NEXT_BUTTONS = "EnablePreviousNextButtons";

        /// <summary>
        /// The signature signing view resizable by user or not
        /// </summary>
        internal const string REG_ESI_SIGVIEW_RESIZABLE = "SignViewResizable";

        /// <summary>
        /// Stored as the text "width, height", which the ESISignViewSize setter writes and its
        /// getter parses with the Size type converter.
        /// </summary>
        internal const string REG_ESI_SIGNVIEW_PREFER_SIZE = "SignViewPreferSize";
        /// <summary>
        /// Read by ESISignatureImageZoom through _GetBoolValue, so it accepts True/False text or an
        /// integer and defaults to false.
        /// </summary>
        internal const string REG_ESI_SIGNATUREIMAGE_ZOOM = "SignatureImageZoom";

        /// <summary>
        /// The blank border ratio around the signature capture image
        /// </summary>
        internal const string REG_ESI_SIGNATUREIMAGE_BORDER = "SignatureImageBorder";

        /// <summary>
        /// Enlarge size of signing button
        /// </summary>
        internal const string REG_ESI_SIGNING_BUTTONSIZE = "SigningButtonSize";
        /// <summary>
        /// While singnal is captured, the signature signinig view will be hedded and an Embedded
        /// Host View is launched.  The refreshing interval determined.
        /// </summary>
        internal const string REG_ESI_HOSTVIEW_REFRESH_INTERVAL = "HostViewRefreshIntervalMS";

        /// <summary>
        /// The registry path contains device control configuration
        /// </summary>
        private const string REG_DEVICECONTROL_PATH = @"SOFTWARE\Evrinex Systems, Inc.\GemView\SigTool\DeviceControl";

        /// <summary>
        /// Lives under REG_DEVICECONTROL_PATH and is parsed case-insensitively into PenEnableMode
        /// by PenControlCase, falling back to PenEnableMode.Default.
        /// </summary>
        private const string REG_PENENABLE_MODE = @"PenEnableMode";

        /// <summary>
        /// Kept under REG_DEVICECONTROL_PATH rather than REG_ESI_PATH, so SetHyperDriveRegistryKey
        /// does not move it.
        /// </summary>
        internal const string REG_DISPLAY_APPEARANCE = @"DisplayAppearance";

        /// <summary>
        /// The Store Location of the server certificate
        /// </summary>
        private const string REG_DEVICESERVER_X509STORE_LOCATION = @"WCFServerX509StoreLocation";

        /// <summary>
        /// The Store Name of the server certificate
        /// </summary>
        private const string REG_DEVICESERVER_X509STORE_NAME = @"WCFServerX509StoreName";

        /// <summary>
        /// The WCF server certificate name.
        /// </summary>
        private const string REG_DEVICESERVER_X509_SUBJECTNAME = @"WCFServerX509SubjectName";

        /// <summary>
        /// The Store Location of the client certificate
        /// </summary>
        private const string REG_DEVICECLIENT_X509STORE_LOCATION = @"WCFCleintX509StoreLocation";

        /// <summary>
        /// The Store Name of the client certificate
        /// </summary>
        private const string REG_DEVICECLIENT_X509STORE_NAME = @"WCFClientX509StoreName";

        /// <summary>
        /// The WCF client certificate name.
        /// </summary>
        private const string REG_DEVICECLIENT_X509_SUBJECTNAME = @"WCFClientX509SubjectName";

        /// <summary>
        /// The HTTP URL of the GemView device service
        /// </summary>
        private const string REG_DEVICESERVER_HTTP_URL = @"WCFServerHttpURL";

        /// <summary>
        /// The TCP port of the GemView device service
        /// </summary>
        private const string REG_DEVICESERVER_TCP_PORT = @"WCFServerTcpPort";

        /// <summary>
        /// The named pipe URL of the GemView device service
        /// </summary>
        private const string REG_DEVICESERVER_PIPE_URL = @"WCFServerPipeURL";

        /// <summary>
        /// The displayed adapter prefix stored in registry.
        /// </summary>
        private const string DISPLAYNAME_PREFIX = @"\\.\DISPLAY";
        /// <summary>
        /// After 5 minutes, cancel the previous lock screen settings.
        /// </summary>
        internal const double UPDATE_TIMEOUT_MINUTES = 5.0;

        /// <summary>
        /// Maintaining multiple desktop size and display name associations, as for current implementation, 
        /// supporting up to 10 preceding stationary displays connecting to the host with a number of pre-configured 
        /// back panel ports.
        /// </summary>
        internal const int TOTAL_DISPLAY_ENTRIES = 10;
        /// <summary>
        /// Set Hyperdrive mode one
        /// </summary>
        internal static void SetHyperDriveRegistryKey()
        {

            // Repoints the mutable REG_ESI_PATH, which every ESI property, _GetBoolValue and
            // ImageRefreshInterval read at call time; reads made before this call used the old
            // path, and nothing in this class sets it back, so the switch lasts for the rest of
            // the process.
            REG_ESI_PATH = @"SOFTWARE\Evrinex\SigToolEHDGV\Properties";
        }
        /// <summary>
        /// Opens HKLM through the 64-bit registry view, so the snapshot table resolves to the same
        /// physical key whether the process runs as 32-bit or 64-bit; each access returns a newly
        /// opened base key.
        /// </summary>
        private static RegistryKey RegistryKeyLocalMachine64View
        {
            get
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
        }

        /// <summary>
        /// Builds the snapshot table path on every access by asking Terminal Services for the user
        /// name of the current session, so each logged-on user gets a separate DisplaySnapShots
        /// subkey. If the query fails, the shared DisplaySnapShots key itself is used.
        /// </summary>
        private static string DisplayConfigureRegistrykeyPath
        {
            get
            {
                string sUserName = null;

                uint bytesReturned = 0;
                IntPtr buffer = IntPtr.Zero;

                // The session id: WTS_CURRENT_SESSION  ("my session to get info from")    
                if (WinAPIs.WTSQuerySessionInformation(WinAPIs.WTS_CURRENT_SERVER_HANDLE, WinAPIs.WTS_CURRENT_SESSION,
                    WinAPIs.WTS_INFO_CLASS.WTSUserName, out buffer, out bytesReturned) && bytesReturned > 0)
                {
                    // The returned buffer is read as ANSI text and copied into a managed string
                    // before WTSFreeMemory releases it; the free happens only on the success path,
                    // where a buffer was actually returned.
                    sUserName = Marshal.PtrToStringAnsi(buffer);
                    WinAPIs.WTSFreeMemory(buffer);

                }
                if (sUserName == null)
                {
                    // A null name here only changes the path; reads and writes continue against
                    // the shared key, so settings from users whose name lookup fails all land in
                    // one place.
                    log.Debug(String.Format("Failed to get current session login user name"));
                }

                // Example: a session whose user name is U gives a path ending in
                // DisplaySnapShots\U; with no user name, the DisplayName values sit directly under
                // DisplaySnapShots.
                return (sUserName == null) ? String.Format(@"SOFTWARE\Evrinex Systems, Inc.\GemView\DisplaySnapShots") :
                    String.Format(@"SOFTWARE\Evrinex Systems, Inc.\GemView\DisplaySnapShots\{0}", sUserName);
            }

        }
        /// <summary>
        /// Returns the value's ToString text, or an empty string when the key or the value is
        /// absent or GetValue throws. It never returns null, which lets callers parse or compare
        /// the result directly; exceptions thrown by OpenSubKey itself are not caught here and
        /// reach the caller.
        /// </summary>
        private static string GetRegistryValue(RegistryKey Parentkey, string keyName, string itemName)
        {
            string value = String.Empty;
            // The key is opened read-only and disposed when the using block ends, whatever path
            // the lookup takes.
            using (RegistryKey _regKey = Parentkey.OpenSubKey(keyName))
            {
                if (_regKey != null)
                {
                    try
                    {
                        // A DWORD value comes back as a boxed int, so its ToString gives decimal
                        // text, which callers such as DeviceServerTcpPort and ImageRefreshInterval
                        // parse again.
                        Object retValue = _regKey.GetValue(itemName);
                        if (retValue != null)
                            value = retValue.ToString();
                    }
                    catch (Exception e)
                    {
                        // Read failures are reported only at debug level and look the same to the
                        // caller as a missing value.
                        value = String.Empty;
                        log.Debug(String.Format("Failed to access item {0} under the key {1}. Msg: {2}",
                            itemName, keyName, e.Message
                            ));
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Generic reader for enum and string settings. The raw text is parsed as an enum name
        /// ignoring case, and any failure, including the empty text of a missing value, yields
        /// defValue. Example: "currentuser" for a StoreLocation setting gives
        /// StoreLocation.CurrentUser, while "" gives the supplied default. Enum.Parse also accepts
        /// numeric text and returns that underlying value.
        /// </summary>
        private static object _GetRegistryItem(RegistryKey Parentkey, String keyName, String itemName, object defValue, Type type)
        {
            object value = null;
            string strValue = GetRegistryValue(Parentkey, keyName, itemName);

            try
            {
                value = Enum.Parse(type, strValue, true);
            }
            catch (Exception e)
            {
                // defValue is formatted into the log message, so callers must pass a non-null
                // default; every caller in this class does.
                log.Debug(String.Format("Couldn't convert '{0}' to type '{1}', default vaule '{2}' applied; MSG: '{3}' ",
               strValue,
               type.Name,
               defValue.ToString(),
              e.Message

                   ));
                value = defValue;
            }

            // For string settings, Enum.Parse above throws because string is not an enum, so the
            // catch has already set defValue. This branch then replaces it with the raw text
            // unless that text is empty; e.g. DeviceServerX509SubjectName with no value returns
            // "GemViewWCFServerCert".
            if (type.Equals(typeof(string)))
            {
                value = String.IsNullOrEmpty(strValue) ? defValue : strValue;
            }
            return value;
        }
        /// <summary>
        /// Writes one value and returns true only when SetValue completes; failures to open or
        /// write are logged and turned into false rather than thrown. With bCreateKey the key path
        /// is created if missing; otherwise a missing key makes the call a no-op that returns
        /// false.
        /// </summary>
        private static bool _SetRegistryValue(RegistryKey Parentkey, String keyName, String itemName, object itemValue, bool bCreateKey = false)
        {
            bool bRet = false;
            try
            {
                // CreateSubKey opens the key writable, creating intermediate keys as needed;
                // OpenSubKey with true opens an existing key writable and yields null if the key
                // does not exist.
                using (RegistryKey _regKey = bCreateKey ? Parentkey.CreateSubKey(keyName) : Parentkey.OpenSubKey(keyName, true))
                {
                    if (_regKey == null)
                    {
                        log.Debug(String.Format("Couldn't open '{0}'.", keyName));
                    }
                    else
                    {
                        try
                        {
                            // SetValue infers the registry kind from the object: int becomes a
                            // DWORD and string stays a string, while bool arguments are stored as
                            // their "True"/"False" text, which _GetBoolValue reads back.
                            _regKey.SetValue(itemName, itemValue);
                            bRet = true;
                        }
                        catch (Exception e)
                        {
                            log.Debug(String.Format("Failed to set item {0} to {1}. Msg: {2}.", itemName,
                                itemValue, e.Message));

                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Covers exceptions raised while opening or creating the key, such as lacking
                // write access to HKLM.
                log.Debug(String.Format("Failed to open {0}. Msg: {1}.", keyName, e.Message));
            }



            return bRet;
        }
        /// <summary>
        /// Read-only setting; a missing, empty or unrecognized value gives PenEnableMode.Default.
        /// </summary>
        internal static SigToolESIDeviceGV.PenEnableMode PenControlCase
        {
            get
            {
                return (SigToolESIDeviceGV.PenEnableMode)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_PENENABLE_MODE, SigToolESIDeviceGV.PenEnableMode.Default, typeof(SigToolESIDeviceGV.PenEnableMode));
            }
        }
        /// <summary>
        /// The VMware GemView display appearance behavior
        /// </summary>
        [DescriptionAttribute("Defines the behavior of the GemView tablet display after the method Hide()  has been called.")]
        public static SigToolESIDeviceGV.GemViewDisplayIdleAppearance DisplayAppearance
        {
            get
            {
                // Parsed case-insensitively from the DeviceControl key; anything that does not
                // parse yields GemViewDisplayIdleAppearance.Default.
                return (SigToolESIDeviceGV.GemViewDisplayIdleAppearance)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DISPLAY_APPEARANCE, SigToolESIDeviceGV.GemViewDisplayIdleAppearance.Default, typeof(SigToolESIDeviceGV.GemViewDisplayIdleAppearance));
            }
            set
            {
                // bCreateKey is not set, so the DeviceControl key must already exist for the value
                // to be stored; the write result is discarded, and a failed write leaves the old
                // value with only a debug log.
                _SetRegistryValue(Registry.LocalMachine, REG_DEVICECONTROL_PATH, REG_DISPLAY_APPEARANCE, value);
            }
        }
        /// <summary>
        /// The Store Location of the server certificate
        /// </summary>
        internal static StoreLocation DeviceServerX509StoreLocation
        {
            get
            {
                // Accepts a StoreLocation name in any case, e.g. "CurrentUser"; missing or unknown
                // text gives StoreLocation.LocalMachine.
                return (StoreLocation)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_X509STORE_LOCATION, StoreLocation.LocalMachine, typeof(StoreLocation));
            }
        }

        /// <summary>
        /// The Store name of the server certificate
        /// </summary>
        internal static StoreName DeviceServerX509StoreName
        {
            get
            {
                // Accepts a StoreName such as "Root" or "My" in any case; anything else falls back
                // to StoreName.My.
                return (StoreName)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_X509STORE_NAME, StoreName.My, typeof(StoreName));
            }
        }

        /// <summary>
        /// The WCF server certification name defined in the registry.
        /// </summary>
        internal static string DeviceServerX509SubjectName
        {
            get
            {
                // Any non-empty text is returned unchanged; only an empty or missing value falls
                // back to the built-in subject name.
                return (string)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_X509_SUBJECTNAME, "GemViewWCFServerCert", typeof(string));
            }
        }

        /// <summary>
        /// The Store Location of the client certificate
        /// </summary>
        internal static StoreLocation DeviceClientX509StoreLocation
        {
            get
            {
                // Read from its own value, separate from the server store settings, with the same
                // LocalMachine fallback.
                return (StoreLocation)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICECLIENT_X509STORE_LOCATION, StoreLocation.LocalMachine, typeof(StoreLocation));
            }

        }
        /// <summary>
        /// The Store name of the client certificate
        /// </summary>
        internal static StoreName DeviceClientX509StoreName
        {
            get
            {
                // The client store name falls back to StoreName.My, the same default as the server
                // side.
                return (StoreName)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICECLIENT_X509STORE_NAME, StoreName.My, typeof(StoreName));
            }
        }
        /// <summary>
        /// The WCF client certificate name.
        /// </summary>
        internal static string DeviceClientX509SubjectName
        {
            get
            {
                // As with the server name, only an empty value triggers the built-in default
                // subject name.
                return (string)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICECLIENT_X509_SUBJECTNAME, "GemViewWCFClientCert", typeof(string));
            }
        }

        /// <summary>
        /// The named pipe URL of the GemView device service
        /// </summary>
        internal static string DeviceServerPipeURL
        {
            get
            {
                // A non-empty registry value replaces the whole default pipe address.
                return (string)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_PIPE_URL, "net.pipe://localhost/EvrinexService/GemViewDeviceService", typeof(string));
            }
        }

        /// <summary>
        /// The HTTP URL of the GemView device service
        /// </summary>
        internal static string DeviceServerHttpURL
        {
            get
            {
                // The default carries {0} and {1} placeholders, so whatever uses this address has
                // to fill them in; a registry override is returned exactly as stored.
                return (string)_GetRegistryItem(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_HTTP_URL, "http://{0}:{1}/EvrinexService/GemViewDeviceService", typeof(string));
            }
        }

        /// <summary>
        /// The TCP port of the GemView device service
        /// </summary>
        internal static int DeviceServerTcpPort
        {
            get
            {
                int port;
                // A missing value gives empty text, which TryParse rejects, so it ends at port 0
                // and then at the default.
                if (!int.TryParse(GetRegistryValue(Registry.LocalMachine, REG_DEVICECONTROL_PATH,
               REG_DEVICESERVER_TCP_PORT), out port))
                    port = 0;

                // Zero or negative values also take the default: "abc" gives 8733, "-1" gives
                // 8733, and "9000" gives 9000. No upper bound is checked.
                if (port <= 0)
                    port = 8733;

                return port;
            }
        }
        /// <summary>
        /// Scroling unit tesetings, please disalbe it while releasing
        /// </summary>
        internal static bool ScrollTestingFlag
        {
            get
            {
                // Reads ScrollTesting from REG_ESI_PATH through _GetBoolValue; an unset value
                // means false.
                return _GetBoolValue("ScrollTesting", false);
            }
        }
        [DescriptionAttribute("The ISignHost::BaseESignatureWindowHandle view refreshing interval in millisecond.")]
        public static int ImageRefreshInterval
        {
            get
            {
                // 1000 ms is used both as the starting value and as the fallback, so the result is
                // 1000 whenever the registry text does not parse.
                int interval = 1000;
                string str = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH,
                    REG_ESI_HOSTVIEW_REFRESH_INTERVAL);

                try
                {

                    // Convert.ToInt32 throws on the empty string returned for a missing value, so
                    // an unset value lands in the catch; zero or negative text is returned as is.
                    interval = Convert.ToInt32(str);
                }
                catch (Exception)
                {
                    log.Debug(string.Format("Invalid '{0}' in registry. The default '{1}' applied",
                   REG_ESI_HOSTVIEW_REFRESH_INTERVAL, 1000));
                    interval = 1000;
                }

                return interval;
            }
            set
            {
                // Stored as decimal text rather than as a DWORD; the getter's Convert.ToInt32
                // reads either form back.
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH,
                     REG_ESI_HOSTVIEW_REFRESH_INTERVAL, value.ToString());
            }

        }
        /// <summary>
        /// Returns the lowest-index saved snapshot that is occupied, has a non-negative
        /// SelectBoundIndex and holds display bounds equal to the current ones in any order, or
        /// null when none does. GemViewDisplayName depends on the non-negative index to pick a
        /// saved rectangle from the result.
        /// </summary>
        private static DesktopSnapshot GetIdenticalTopSnapshot()
        {
            List<DesktopSnapshot> SavedSnapshots = GetAllSavedDesktopSnapshot();
            // the Desktop before saving the settings
            List<Rectangle> CurrDisplayBounds = GemViewDisplay.CurrentDesktopDisplayBounds;
            // Aggregate without a seed throws InvalidOperationException when no display bounds are
            // reported; inside GemViewDisplayName the outer catch turns that into an empty name.
            Rectangle CurrDesktop = CurrDisplayBounds.Aggregate((sum, rec) => Rectangle.Union(sum, rec));
            List<DesktopSnapshot> slots = new List<DesktopSnapshot>();
            DesktopSnapshot selectedSnapshot = null;

            // check the snapshots with all displays available
            foreach (DesktopSnapshot ss in SavedSnapshots.FindAll(
                delegate (DesktopSnapshot ss) { return ss.SelectDisplayName.StartsWith(DISPLAYNAME_PREFIX) && (!(ss.SelectBoundIndex < 0)); }))
            {

                // The first match wins, so if two slots hold the same layout, the one with the
                // lower registry index is used.
                if (SameRectangles(ss.DisplayBounds, CurrDisplayBounds))
                {
                    selectedSnapshot = ss;
                    log.Debug(string.Format("The same sized desktop snapshot '{0}' mactechs the current desktop. Take it. ", ss));

                    break;
                }
            }

            return selectedSnapshot;
        }
        /// <summary>
        /// Chooses the snapshot that best fits the current desktop. A single occupied slot is taken
        /// outright; among several, only those whose overall desktop size matches are kept, a
        /// unique one is taken, and among several same-sized ones, an exact bounds match wins,
        /// otherwise the one whose desktop top-left corner is nearest. It returns null when no slot
        /// is occupied or none has the current size.
        /// </summary>
        private static DesktopSnapshot GetClosestDesktopSnapshot()
        {
            List<DesktopSnapshot> SavedSnapshots = GetAllSavedDesktopSnapshot();
            // the Desktop before saving the settings
            List<Rectangle> CurrDisplayBounds = GemViewDisplay.CurrentDesktopDisplayBounds;
            Rectangle CurrDesktop = CurrDisplayBounds.Aggregate((sum, rec) => Rectangle.Union(sum, rec));
            List<DesktopSnapshot> slots = new List<DesktopSnapshot>();
            DesktopSnapshot selectedSnapshot = null;

            // get all saved snapshots start with displayprefix
            slots = SavedSnapshots.FindAll(delegate (DesktopSnapshot ss)
            { return ss.SelectDisplayName.StartsWith(DISPLAYNAME_PREFIX); });

            // With exactly one occupied slot, its bounds are not compared at all, so it is
            // returned even for a different layout.
            if (slots.Count == 1)
            {
                selectedSnapshot = slots[0];
                log.Debug(string.Format("Only one desktop snapshot '{0}' is valid.  Take it", selectedSnapshot));
            }

            // there are more than 1 valid
            else if (slots.Count > 1)
            {

                // check the size is same as the current count
                List<DesktopSnapshot> sameSizedSlots = slots.FindAll(delegate (DesktopSnapshot ss)
                {
                    // The union of a snapshot's rectangles is the bounding box of its whole
                    // desktop; only its size is compared, so a layout that keeps its size but is
                    // shifted in position still qualifies.
                    Rectangle Desktop = ss.DisplayBounds.Aggregate((sum, rec) => Rectangle.Union(sum, rec));

                    return Desktop.Size.Equals(CurrDesktop.Size);
                });

                if (sameSizedSlots.Count == 1)
                {
                    selectedSnapshot = sameSizedSlots[0];
                    log.Debug(string.Format("Only one desktop snapshot '{0}' has same size as current desktop.  Take it", selectedSnapshot));
                }
                else if (sameSizedSlots.Count > 1)
                {
                    // Starting at Int32.MaxValue lets the first same-sized snapshot become the
                    // candidate; the strict less-than keeps the earlier slot when offsets tie.
                    int MinOffset = Int32.MaxValue;
                    foreach (DesktopSnapshot ss in sameSizedSlots)
                    {
                        // An exact match ends the search even if another slot was already the
                        // nearest candidate, so exact matches take priority over distance.
                        if (SameRectangles(ss.DisplayBounds, CurrDisplayBounds))
                        {
                            selectedSnapshot = ss;
                            log.Debug(string.Format("The same sized desktop snapshot '{0}' mactechs the current desktop. Take it. ", ss));

                            break;
                        }

                        // find the topleft point of the snapshot
                        Rectangle rec = ss.DisplayBounds.Aggregate((sum, rec0) => Rectangle.Union(sum, rec0));
                        // Squared distance between the two top-left corners, which avoids a square
                        // root. Example: current desktop at (0,0) and snapshot desktop at
                        // (-1920,0) gives 1920 squared = 3,686,400, so a snapshot at (0,0) with a
                        // different split, scoring 0, is preferred.
                        int SqrOffset = (rec.X - CurrDesktop.X) * (rec.X - CurrDesktop.X) + (rec.Y - CurrDesktop.Y) * (rec.Y - CurrDesktop.Y);

                        if (SqrOffset < MinOffset)
                        {
                            MinOffset = SqrOffset;
                            selectedSnapshot = ss;
                            log.Debug(string.Format("The same sized desktop snapshot '{0}' is the most closed one so far. Keep it as candidate. ", ss));
                        }
                    }
                    log.Debug(string.Format("The desktop snapshot '{0}' has been seleced. ", selectedSnapshot));
                }
            }
            return selectedSnapshot;
        }

        /// <summary>
        /// Always returns TOTAL_DISPLAY_ENTRIES snapshots in slot order, one per DisplayName value,
        /// with an absent value passing empty text together with its index. The path and the 64-bit
        /// key are resolved again on every iteration, so the session user name is queried once per
        /// slot. The callers treat a slot as occupied only when its SelectDisplayName starts with
        /// DISPLAYNAME_PREFIX.
        /// </summary>
        private static List<DesktopSnapshot> GetAllSavedDesktopSnapshot()
        {
            List<DesktopSnapshot> ret = new List<DesktopSnapshot>();
            for (int i = 0; i < Settings.TOTAL_DISPLAY_ENTRIES; i++)
            {
                // get the one with the display names start with the prefix
                DesktopSnapshot ss = new DesktopSnapshot(GetRegistryValue(RegistryKeyLocalMachine64View,
                            DisplayConfigureRegistrykeyPath, String.Format("{0}{1}",
                            REG_DISPLAYNAME, i)), i);

                ret.Add(ss);
            }

            return ret;
        }

        /// <summary>
        /// Returns true when both lists hold the same rectangles in any order, comparing location
        /// and size exactly; lists of different length never match, and two empty lists do.
        /// Example: [(1920,0,1280,800),(0,0,1920,1080)] matches
        /// [(0,0,1920,1080),(1920,0,1280,800)].
        /// </summary>
        private static bool SameRectangles(List<Rectangle> source, List<Rectangle> target)
        {
            bool bRet = false;

            if (source.Count == target.Count)
            {
                try
                {
                    // Sorting by X and then by Y makes the result independent of the order in
                    // which displays were enumerated; ToList builds new lists, so the caller's
                    // lists keep their order.
                    source = source.OrderBy(rec => rec.X).ThenBy(rec => rec.Y).ToList();
                    target = target.OrderBy(rec => rec.X).ThenBy(rec => rec.Y).ToList();
                }
                catch (Exception e)
                {
                    log.Debug(string.Format("Failed to order '{0}' and '{1}'. Msg: {2}",
                        source.ToString(), target.ToString(), e.Message));
                }

                // Rectangle.Equals compares X, Y, Width and Height, so a display moved or resized
                // by one pixel is a mismatch.
                bRet = true;
                for (int i = 0; i < source.Count; i++)
                {
                    if (!source[i].Equals(target[i]))
                    {
                        bRet = false;
                        break;
                    }
                }
            }

            return bRet;
        }
        /// <summary>
        /// Picks the lowest-index slot whose name lacks DISPLAYNAME_PREFIX. When every slot is
        /// occupied, it evicts the one with the oldest Timestamp, keeping the lower index on ties.
        /// source must not be empty because of source[0]; GetAllSavedDesktopSnapshot always
        /// supplies ten entries.
        /// </summary>
        private static DesktopSnapshot FindIdleSlot(List<DesktopSnapshot> source)
        {


            // no matched slot, find a slot that is not occuppied
            DesktopSnapshot IdleSlot = source.Find(delegate (DesktopSnapshot s) { return !s.SelectDisplayName.StartsWith(DISPLAYNAME_PREFIX); });

            // all ocuupied, find the least recently used one
            if (IdleSlot == null)
            {
                IdleSlot = source[0];
                for (int i = 0; i < source.Count; i++)
                {
                    if (source[i].Timestamp < IdleSlot.Timestamp)
                    {
                        IdleSlot = source[i];
                    }

                }
            }
            return IdleSlot;
        }
        /// <summary>
        /// Records disName for the current desktop layout. A slot with the same display count and
        /// identical bounds is reused; otherwise a free or least recently used slot is taken from
        /// all ten. The slot is then filled in and serialized with ToString into its DisplayName
        /// value, creating the key if needed, and true is returned only if that write succeeded.
        /// </summary>
        private static bool SaveDisplayName(string disName)
        {
            bool bRet = false;

            DesktopSnapshot Slot = null;

            // the Desktop before saving the settings
            List<Rectangle> CurrDisplayBounds = GemViewDisplay.CurrentDesktopDisplayBounds;
            List<DesktopSnapshot> SavedSnapshots = GetAllSavedDesktopSnapshot();

            // first try to find slots with same number of dispalys
            List<DesktopSnapshot> sameCountSlots = SavedSnapshots.FindAll(
                delegate (DesktopSnapshot ss) { return ss.DisplayBounds.Count == CurrDisplayBounds.Count; }
                );

            // Only when no saved layout has the current number of displays does the search fall
            // straight through to a free or oldest slot.
            if (sameCountSlots.Count <= 0)
            {

                // FindIdleSlot receives the whole table, not just the same-count slots, so any of
                // the ten slots may be overwritten.
                Slot = FindIdleSlot(SavedSnapshots);
            }

            // move on to look for size (same number of displays "likely" have same size)
            else
            {
                // Two slots can hold the same bounds; only the lower-index one is updated and the
                // other is left as it was.
                List<DesktopSnapshot> sameBoundSlots = sameCountSlots.FindAll(
                    delegate (DesktopSnapshot ss) { return SameRectangles(ss.DisplayBounds, CurrDisplayBounds); }
                    );

                // found the first one that are bonding match
                if (sameBoundSlots.Count > 0)
                {
                    Slot = sameBoundSlots[0];
                }
                else
                {
                    Slot = FindIdleSlot(SavedSnapshots);
                }
            }

            if (Slot != null)
            {

                try
                {

                    Slot.SelectDisplayName = disName;
                    // SelectBoundIndex is an index into Screen.AllScreens, yet GemViewDisplayName
                    // later uses it to index DisplayBounds, which is filled from
                    // GemViewDisplay.CurrentDesktopDisplayBounds; both lists must enumerate
                    // displays in the same order for that lookup to reach the right rectangle.
                    for (int i = 0; i < Screen.AllScreens.Length; i++)
                    {
                        if (Screen.AllScreens[i].DeviceName.Equals(disName, StringComparison.OrdinalIgnoreCase))
                        {
                            Slot.SelectBoundIndex = i;
                            break;
                        }

                    }
                    Slot.DisplayBounds = CurrDisplayBounds;
                    // This Timestamp drives least-recently-used eviction in FindIdleSlot and is
                    // separate from the DisplayNameTimestamp value that governs freshness in
                    // GemViewDisplayName.
                    Slot.Timestamp = DateTime.Now;
                    // update the registry
                    bRet = _SetRegistryValue(RegistryKeyLocalMachine64View, DisplayConfigureRegistrykeyPath,
                        String.Format("{0}{1}", REG_DISPLAYNAME, Slot.RegistryIndex), Slot.ToString(), true);


                }
                catch (Exception e)
                {
                    // Any exception during filling or serializing leaves bRet false, so the caller
                    // sees the same result as a failed registry write.
                    log.Error(String.Format("Failed to access registry. Msg: {0}", e.Message));
                }
            }
            return bRet;
        }
        /// <summary>
        /// Pairs a stored display choice with a freshness timestamp. The setter records the choice
        /// for the current layout, and the getter hands it back only within the timeout and only
        /// after checking it against the screens that are connected now.
        /// </summary>
        internal static string GemViewDisplayName
        {
            get
            {
                // There are three distinct results: an empty string when the stored choice is
                // stale, unreadable or has no matching snapshot; null when a snapshot matched but
                // no current screen fits it; otherwise a device name.
                string SelectedDisplayName = "";



                try
                {
                    // double check if the settings in registry are time out of date
                    DateTime time = DateTime.Parse(GetRegistryValue(RegistryKeyLocalMachine64View,
                                DisplayConfigureRegistrykeyPath, REG_DISPLAYNAME_TIMESTAMP));

                    DateTime now = DateTime.Now;

                    // Math.Abs makes the window two-sided: with UPDATE_TIMEOUT_MINUTES at 5, a
                    // timestamp written at 10:00 is honored from 9:55 to 10:05. A missing
                    // timestamp is empty text, DateTime.Parse throws, and the outer catch returns
                    // an empty name.
                    if (Math.Abs(now.Subtract(time).TotalMinutes) < UPDATE_TIMEOUT_MINUTES)
                    {

                        DesktopSnapshot GemViewDisplaySnapshot = GetIdenticalTopSnapshot();

                        if (GemViewDisplaySnapshot != null)
                        {
                            SelectedDisplayName = GemViewDisplaySnapshot.SelectDisplayName;
                            // additional adjustment/improvement, in case the user changing the desktop setting at runtime
                            // firtly, comparing the retriveds latest LockScreenBounds with the Bounds of the current selected Display by name,
                            // if bounds match: no need to readjustment.
                            // else, comparing the retriveds latest LockScreenBounds with the Bounds of the Displays avaiable, if matched: return the new display name
                            // else, the intersection area of all the overlapping part, find the most matched display 
                            //  finally if none matched, set name to empty then return
                            try
                            {
                                String CurrentDisplayName = String.Empty;
                                string ExistingDisName = string.Empty;
                                string bkupDisName = string.Empty;
                                // SelectBoundIndex picks the rectangle that belonged to the chosen
                                // display in the saved layout; an index past the end throws, and
                                // the inner catch keeps the stored name without further checks.
                                Rectangle SavedDisplayBound = GemViewDisplaySnapshot.DisplayBounds[
                                    GemViewDisplaySnapshot.SelectBoundIndex];
                                int MostIntersectArea = 0;

                                log.Debug(string.Format("Adjusting---the bound ({0}), with display name '{1}',  retrieved from storage.",
                                    SavedDisplayBound, SelectedDisplayName));

                                foreach (Screen scr in Screen.AllScreens)
                                {
                                    Rectangle CurrDisplayBound = scr.Bounds;


                                    // When GemViewDisplay.GetDisplaySize reports a non-zero width
                                    // and height, that size replaces the one from Screen.Bounds
                                    // for this comparison, while the location from Screen.Bounds
                                    // is kept.
                                    Size displaySize = GemViewDisplay.GetDisplaySize(scr.DeviceName);

                                    if ((displaySize.Width != 0) && (displaySize.Height != 0))
                                    {
                                        CurrDisplayBound.Size = displaySize;
                                    }


                                    // An exact match ends the loop at once, so the intersection
                                    // and backup checks are skipped for the remaining screens.
                                    if (SavedDisplayBound.Equals(CurrDisplayBound))
                                    {
                                        CurrentDisplayName = scr.DeviceName;
                                        log.Debug(String.Format(
                                            "The retrieved bound ({0}), with retrieved display name '{1}', matches the bound of the current display '{2}'",
                                            SavedDisplayBound, SelectedDisplayName, CurrentDisplayName));
                                        break;

                                    }

                                    // checking if the saved bound has any overlapping with other display
                                    Rectangle IntersectRec = Rectangle.Intersect(SavedDisplayBound, CurrDisplayBound);
                                    // Rectangle.Intersect yields an empty rectangle when there is
                                    // no overlap, giving an area of 0. Example: saved
                                    // (1920,0,1280,800) against a screen at (1920,0,1920,1080)
                                    // overlaps by 1280x800 = 1,024,000, while a screen at
                                    // (0,0,1920,1080) only touches it and scores 0.
                                    int CurrArea = IntersectRec.Width * IntersectRec.Height;
                                    log.Debug(string.Format("Checking rec: '{0}' with display name '{1}'. Intersect rectangle: {2}. Intersect area: {3}",
                                        CurrDisplayBound, scr.DeviceName, IntersectRec.ToString(), CurrArea.ToString()));

                                    // The strict greater-than means an area of 0 never selects a
                                    // screen, and the earlier screen wins when two overlap
                                    // equally.
                                    if (CurrArea > MostIntersectArea)
                                    {

                                        MostIntersectArea = CurrArea;
                                        ExistingDisName = scr.DeviceName;

                                        log.Debug(string.Format("The rec  '{0}' is temporately selected for now",
                                            CurrDisplayBound));
                                    }

                                    // just in case none overlapping
                                    if (scr.DeviceName.Equals(SelectedDisplayName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Remembers that the stored name still names a connected
                                        // screen; this is used only when no screen overlaps the
                                        // saved rectangle at all.
                                        bkupDisName = scr.DeviceName;
                                        log.Debug("The selected display name retrieved from storage is valid.");
                                    }

                                }

                                // Priority is an exact bounds match, then the largest overlap,
                                // then the stored name if it is still connected; if none of these
                                // applies, the result is null.
                                if (!string.IsNullOrEmpty(CurrentDisplayName))
                                {
                                    // Saving again refreshes the slot's own Timestamp, which keeps
                                    // it from eviction, but it does not rewrite
                                    // DisplayNameTimestamp, so the freshness window is not
                                    // extended.
                                    SelectedDisplayName = CurrentDisplayName;
                                    // the name retrieved from storage perfectly matched the bounds again, sync back to storage
                                    SaveDisplayName(SelectedDisplayName);
                                    log.Debug(string.Format("The retrived setting perfectly matches the current display setting."
                                        + " The settings has been writen back to storage with selected display '{0}'. ",
                                        SelectedDisplayName));
                                }
                                else if (!string.IsNullOrEmpty(ExistingDisName))
                                {
                                    SelectedDisplayName = ExistingDisName;
                                    log.Info(string.Format("The most intersect. The dispay name updated to '{0}'", SelectedDisplayName));

                                }
                                else if (!string.IsNullOrEmpty(bkupDisName))
                                {
                                    SelectedDisplayName = bkupDisName;
                                    log.Info(String.Format("The dispay name was kept as '{0}', retrieved from storage", SelectedDisplayName));

                                }
                                else
                                {
                                    // Null rather than an empty string signals that a fresh
                                    // snapshot existed but no current screen could be matched to
                                    // it.
                                    SelectedDisplayName = null;
                                    log.Info(string.Format("!!! The dispay settings retrievd from storage doesn's match the current display settins. return NULL"
                                        ));
                                }
                            }
                            catch (Exception e)
                            {
                                // If the check throws partway, the name taken from the snapshot is
                                // returned unverified.
                                log.Debug(string.Format("Failed to check display name. Msg: {0}", e.Message));
                            }
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("The DisplayName is out of date. Current time '{0}' and Timestamp '{1}' is over {2} minutes.",
                            now, time, UPDATE_TIMEOUT_MINUTES));
                    }
                }
                catch (Exception e)
                {
                    // Any failure to read or parse the timestamp, or to locate a snapshot, ends
                    // here and yields the empty string.
                    log.Error(String.Format("Failed to access registry. Msg: {0}", e.Message));
                    SelectedDisplayName = "";
                }

                return SelectedDisplayName;
            }
            // Only a name starting with DISPLAYNAME_PREFIX is saved into a snapshot slot, but the
            // timestamp is written for any non-null value, so setting another string just restarts
            // the freshness window for whatever slot already matches. A null value throws on
            // StartsWith before the timestamp write, and the catch logs it.
            set
            {
                try
                {
                    if (value.StartsWith(DISPLAYNAME_PREFIX))
                    {
                        if (!SaveDisplayName(value))
                        {
                            log.Error(String.Format("Failed to write display settings with '{0}' as selected display name",
                            value));
                        }

                    }
                    // The key is created if missing, and DateTime.Now.ToString uses the current
                    // culture, matching the DateTime.Parse in the getter.
                    _SetRegistryValue(RegistryKeyLocalMachine64View,
               DisplayConfigureRegistrykeyPath, REG_DISPLAYNAME_TIMESTAMP, DateTime.Now.ToString(), true);
                }
                catch (Exception e)
                {
                    log.Error(String.Format("Failed to access registry. Msg: {0}", e.Message));
                }
            }
        }

        [DescriptionAttribute("Enable or disable the console window.")]
        public static SigToolESIDeviceGV.ESIMode ESIMode
        {
            get
            {
                // Parsed case-insensitively from REG_ESI_PATH; a missing or unrecognized mode
                // gives ESIMode.Default.
                return (SigToolESIDeviceGV.ESIMode)_GetRegistryItem(Registry.LocalMachine, REG_ESI_PATH,
               REG_ESI_MODE, SigToolESIDeviceGV.ESIMode.Default, typeof(SigToolESIDeviceGV.ESIMode));
            }
            set
            {
                // This setter and the other ESI setters do not create the key, so REG_ESI_PATH
                // must already exist for a write to take effect.
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_MODE, value);
            }
        }

        [DescriptionAttribute("Defines the font name for set_DisplayContent(ESignatureDisplayContent).")]
        public static string ESIDisplayContentFont
        {
            get
            {
                // Returned as raw text; an unset value is an empty string, and no default font is
                // applied here.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_FONTNAME);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_FONTNAME, value);
            }
        }

        [DescriptionAttribute("Defines the set_DisplayContent(ESignatureDisplayContent) text font color.")]
        public static string ESIDisplayContentForeColor
        {
            get
            {
                // Raw registry text, empty when unset; turning it into a colour is left to the
                // caller.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_FORECOLOR);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_FORECOLOR, value);
            }
        }

        [DescriptionAttribute("Defines the set_DisplayContent(ESignatureDisplayContent) text background color.")]
        public static string ESIDisplayContentBackColor
        {
            get
            {
                // Raw registry text, empty when unset, with no colour parsing or default applied
                // here.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_BACKCOLOR);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_BACKCOLOR, value);
            }
        }

        [DescriptionAttribute("Gives the signature signing background color. The default is White.")]
        public static string ESIBackgroundColor
        {
            get
            {
                // Returns an empty string when unset; this getter supplies no fallback colour of
                // its own.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_BACKGROUND_COLOR);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_BACKGROUND_COLOR, value);
            }
        }

        [DescriptionAttribute("Gives the signature signing watermark color.")]
        public static string ESIWaterMarkColor
        {
            get
            {
                // Raw text, empty when no watermark colour has been configured.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_WATERMARK_COLOR);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_WATERMARK_COLOR, value);
            }
        }

        [DescriptionAttribute("Defines the image loaded as the signature signing background.")]
        public static string ESIBackgrounImageFile
        {
            get
            {
                // The path is returned as stored, and an empty string means no background image is
                // set.
                return GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_BACKGROUND_IMAGEFILE);
            }

            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_BACKGROUND_IMAGEFILE, value);
            }
        }

        [DescriptionAttribute("Defines alignment of the text set by set_DisplayContent(ESignatureDisplayContent).")]
        public static ContentAlignment ESIDisplayContentAlign
        {
            get
            {
                // An unset value is empty text, which Enum.Parse rejects, so an unconfigured
                // machine also ends up with TopLeft, and this path logs at Error level.
                ContentAlignment ret;
                string str = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_ALIGN);
                try
                {
                    // The parse is case-sensitive here, unlike _GetRegistryItem, so alignment names
                    // must match the enum spelling.
                    ret = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), str);
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Exception when convert '{0}' to System.Drawing.ContentAlignment; Message: {1}",
                   str, e.Message));
                    ret = ContentAlignment.TopLeft;
                }

                return ret;
            }
            set
            {
                // The setter passes the enum itself; the getter accepts either its name or numeric
                // text, because Enum.Parse handles both.
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_DISPLAYCONTENT_ALIGN, value);
            }
        }

        [DescriptionAttribute("Specifies signature image format. It should be either BMP or JPG.")]
        public static SigToolESIDeviceGV.SignatureImageFormat SignatureImageFormat
        {
            get
            {
                // Parsing is case-sensitive here, so "JPG" matches but "jpg" falls back to
                // SignatureImageFormat.Default, as does an empty value.
                SigToolESIDeviceGV.SignatureImageFormat ret;
                string str = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNATURE_IMAGEFORMAT);

                try
                {
                    ret = (SigToolESIDeviceGV.SignatureImageFormat)Enum.Parse(
                           typeof(SigToolESIDeviceGV.SignatureImageFormat), str);
                }
                catch (Exception e)
                {
                    log.Error(string.Format("Exception when convert '{0}' to SignatureImageFormat. Default value applied; Message: {1}",
                   str, e.Message));

                    ret = SigToolESIDeviceGV.SignatureImageFormat.Default;
                }
                return ret;
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNATURE_IMAGEFORMAT, value);
            }
        }

        internal static Boolean ESISignatureImage_BMP
        {
            get
            {
                // Default, or any format other than JPG, counts as bitmap.
                return (!(SignatureImageFormat == SigToolESIDeviceGV.SignatureImageFormat.JPG));
            }
        }

        /// <summary>
        /// Reads a boolean from REG_ESI_PATH, accepting True/False text or an integer, and falling
        /// back to bDefault otherwise. Example: "true" gives true, "0" gives false, "2" gives true,
        /// and "yes" or an empty value gives bDefault.
        /// </summary>
        private static bool _GetBoolValue(String itemName, bool bDefault)
        {
            bool ret = bDefault;
            string sttr = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, itemName);

            try
            {
                // Convert.ToBoolean(string) accepts "True" or "False" in any case; the empty text
                // of a missing value throws FormatException and moves on to the numeric attempt.
                ret = Convert.ToBoolean(sttr);
            }
            catch (Exception)
            {
                // invalid string to boolean, try number
                try
                {
                    // Numeric fallback: 0 gives false and any other integer gives true; text that
                    // fails both attempts gives bDefault.
                    ret = Convert.ToBoolean(Convert.ToInt32(sttr));
                }
                catch (Exception)
                {
                    log.Debug(String.Format("Invalid '{0}' in registry. The default value '{1}' is applied", itemName, bDefault));
                    ret = bDefault;
                }
            }


            return ret;
        }
        [DescriptionAttribute("Defines whether the Prev and Next buttons are available in the GemView signing area.")]
        public static Boolean ESIPrevNextButtons_Enable
        {
            get
            {
                // Defaults to true, so the buttons are enabled unless the value is explicitly
                // false or 0.
                return _GetBoolValue(REG_ESI_ENABLE_PREV_NEXT_BUTTONS, true);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_ENABLE_PREV_NEXT_BUTTONS, value);
            }
        }

        [DescriptionAttribute("Enables/Disables the signature signing view resizing.")]
        public static Boolean ESISignViewResizable
        {
            get
            {
                // Defaults to true, so resizing is allowed when nothing is configured.
                return _GetBoolValue(REG_ESI_SIGVIEW_RESIZABLE, true);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGVIEW_RESIZABLE, value);
            }
        }

        [DescriptionAttribute("Specifies the signature capturing button size.")]
        public static SigToolESIDeviceGV.ButtonSize ESISigningButtonSize
        {
            get
            {
                // Case-insensitive button size name, with ButtonSize.Default for missing or
                // unknown text.
                return (SigToolESIDeviceGV.ButtonSize)_GetRegistryItem(Registry.LocalMachine, REG_ESI_PATH,
               REG_ESI_SIGNING_BUTTONSIZE, SigToolESIDeviceGV.ButtonSize.Default, typeof(SigToolESIDeviceGV.ButtonSize));
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNING_BUTTONSIZE, value);
            }
        }


        [DescriptionAttribute("Defines the signature signing view width and height.")]
        public static Size ESISignViewSize
        {
            get
            {
                // Starts from the ESIDefaults size, which is what is returned whenever the stored
                // text is blank, fails to parse or is out of range.
                Size size = new Size(SigToolESIDeviceGV.ESIDefaults.SignViewWidth, SigToolESIDeviceGV.ESIDefaults.SignViewHeight);

                string str = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNVIEW_PREFER_SIZE);

                try
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // Parses text such as "800, 600" as written by the setter; a parse failure
                        // is swallowed by the empty catch and leaves the default from above.
                        size = (Size)TypeDescriptor.GetConverter(typeof(Size)).ConvertFromString(str);

                        // A zero or negative value in either dimension resets both to the
                        // defaults, so "0, 600" yields the full default size.
                        if (size.Width <= 0 || size.Height <= 0)
                        {
                            log.Debug(string.Format(
                                "The value of '{0}' in registry is out of range. The defaults ({1}, {2}) are applied.",
                                REG_ESI_SIGNVIEW_PREFER_SIZE, SigToolESIDeviceGV.ESIDefaults.SignViewWidth, SigToolESIDeviceGV.ESIDefaults.SignViewHeight));
                            size.Width = SigToolESIDeviceGV.ESIDefaults.SignViewWidth;
                            size.Height = SigToolESIDeviceGV.ESIDefaults.SignViewHeight;
                        }
                    }
                }
                catch (Exception)
                {
                }

                return size;
            }
            set
            {
                // Written in the same "width, height" form that the getter parses.
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNVIEW_PREFER_SIZE, string.Format("{0}, {1}", value.Width, value.Height));
            }
        }

        [DescriptionAttribute("Enables/Disables the ESISignatureImageBorder setting.")]
        public static Boolean ESISignatureImageZoom
        {
            get
            {
                // Defaults to false, so zooming stays off when nothing is configured.
                return _GetBoolValue(REG_ESI_SIGNATUREIMAGE_ZOOM, false);
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNATUREIMAGE_ZOOM, value);
            }
        }

        [DescriptionAttribute("Defines the signature image blank border in percentage when ESISignatureImageZoom setting is TRUE.")]
        public static float ESISignatureImageBorder
        {
            get
            {
                // Accepts a ratio from 0 to 1 inclusive: "0.05" gives 0.05, while "1.5" or "-0.1"
                // fall back to the default silently, and empty or non-numeric text falls back with
                // a debug log.
                float ret = SigToolESIDeviceGV.ESIDefaults.SignatureImageBorderPercentage;
                string str = GetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNATUREIMAGE_BORDER);
                try
                {

                    ret = (float)Convert.ToDouble(str);

                    if ((ret > 1) || (ret < 0))
                    {
                        ret = SigToolESIDeviceGV.ESIDefaults.SignatureImageBorderPercentage;
                    }
                }
                catch (Exception)
                {
                    log.Debug(string.Format("Invalid '{0}' in registry. The default '{1}' applied",
                        REG_ESI_SIGNATUREIMAGE_BORDER, SigToolESIDeviceGV.ESIDefaults.SignatureImageBorderPercentage));
                    ret = SigToolESIDeviceGV.ESIDefaults.SignatureImageBorderPercentage;
                }

                return ret;
            }
            set
            {
                _SetRegistryValue(Registry.LocalMachine, REG_ESI_PATH, REG_ESI_SIGNATUREIMAGE_BORDER, value);
            }
        }
        /// <summary>
        /// Get the VMware view client protocol
        /// </summary>
        [DescriptionAttribute("Get the VMware view client protocol")]
        internal static WinAPIs.WF_PROTOCOL GetVMwareViewClientProtocol()
        {
            WinAPIs.WF_PROTOCOL protcol = WinAPIs.WF_PROTOCOL.WFProtocolNone;
            // The subkey named after this process's session id is tried first; the Volatile
            // Environment key itself is read only when that gives empty text.
            string BaseRegKeyPath = String.Format(@"Volatile Environment\{0}", System.Diagnostics.Process.GetCurrentProcess().SessionId);
            String MainlineValue = GetRegistryValue(Registry.CurrentUser, BaseRegKeyPath, "ViewClient_Protocol");

            log.Debug("Registry key '" + BaseRegKeyPath + "': " + MainlineValue);

            if (string.IsNullOrEmpty(MainlineValue))
            {
                BaseRegKeyPath = @"Volatile Environment";
                MainlineValue = GetRegistryValue(Registry.CurrentUser, BaseRegKeyPath, "ViewClient_Protocol");
                log.Debug("Registry key '" + BaseRegKeyPath + "': " + MainlineValue);
            }
            // GetRegistryValue never returns null, so Equals can be called directly; matching
            // ignores case, and any other text, including empty, leaves WFProtocolNone.
            if (MainlineValue.Equals("BLAST", StringComparison.OrdinalIgnoreCase))
            {
                protcol = WinAPIs.WF_PROTOCOL.WFProtocolBlast;
            }
            else if (MainlineValue.Equals("PCOIP", StringComparison.OrdinalIgnoreCase))
            {
                protcol = WinAPIs.WF_PROTOCOL.WFProtocolPCoIP;
            }
            else if (MainlineValue.Equals("RDP", StringComparison.OrdinalIgnoreCase))
            {
                protcol = WinAPIs.WF_PROTOCOL.WFProtocolRDP;
            }


            return protcol;

        }

        /// <summary>
        /// Report GV device present by check the display resolution.
        /// </summary>
        [DescriptionAttribute("Report GV device present by check the display resolution.")]
        internal static bool GVDevicePresentByDisplayChecking
        {
            get
            {
                // Reads DisplayCheck from REG_ESI_PATH through _GetBoolValue and treats an unset
                // value as true.
                return _GetBoolValue("DisplayCheck", true);

            }
        }



    }
}
