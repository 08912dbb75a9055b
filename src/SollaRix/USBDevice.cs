/*
 * Detects whether a supported pen digitizer is attached by walking the Windows SetupAPI list of
 * present HID device interfaces and matching each interface path against a vendor and product ID
 * pair. _ModelInfo is the table of supported models. IsAnyPenTabletDeviceExisted and
 * GetGemViewModel walk that table in order and call IsHidDevicePresented for each row.
 * IsHidDevicePresented opens a fresh device-info set, reads each interface path through
 * GetDevicePath, and destroys the set before returning. GemViewModel is the plain record each
 * table row holds.
 */
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// ref. Writing a CreateFile Function to Obtain a Device Handle https://docs.microsoft.com/en-us/windows-hardware/drivers/hid/writing-a-createfile-function-to-obtain-a-device-handle
    /// ref. Finding HID Devices https://docs.microsoft.com/en-us/windows-hardware/drivers/hid/finding-and-opening-a-hid-collection
    /// </summary>
    internal class USBDevice
    {
        /// <summary>
        /// Row order matters: GetGemViewModel returns the first row whose device is present, so
        /// when two listed devices are attached the earlier row wins. Several product IDs share one
        /// model name and size. The VID constants declared below can be used here because const
        /// values are fixed at compile time, unlike static fields, which are initialized in
        /// declaration order.
        /// </summary>
        private static readonly GemViewModel[] _ModelInfo = new GemViewModel[]
        {
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE601, "EvrinexGV7", new System.Drawing.Size(155, 87)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE609, "EvrinexGV7", new System.Drawing.Size(155, 87)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE602, "EvrinexGV10", new System.Drawing.Size(217, 136)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE610, "EvrinexGV10", new System.Drawing.Size(217, 136)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE641, "EvrinexGV10t", new System.Drawing.Size(217, 136)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE603, "EvrinexGV16", new System.Drawing.Size(345, 194)),
            new GemViewModel(GV_PEN_DIGITIZER_VID, 0xE611, "EvrinexGV16", new System.Drawing.Size(345, 194)),
            new GemViewModel(TP_PEN_DIGITIZER_VID, 0x0420, "EvrinexTD12D", new System.Drawing.Size(256, 144)),
            new GemViewModel(TP_PEN_DIGITIZER_VID, 0x0401, "EvrinexTD10", new System.Drawing.Size(217, 136))
        };

        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        const int GV_PEN_DIGITIZER_VID = 1347;
        const int TP_PEN_DIGITIZER_VID = 1704;
        /// <summary>
        /// Queried from the HID library on every access rather than cached. It is the interface
        /// class GUID used both to build and to enumerate the device-info set.
        /// </summary>
        private static Guid HIDGuid
        {
            get
            {
                Guid theClassGuid;
                WinAPIs.HidD_GetHidGuid(out theClassGuid);
                return theClassGuid;
            }
        }
        /// <summary>
        /// Uses the usual two-call pattern. The first call passes no buffer, is expected to fail,
        /// and fills nRequiredSize. The second call fills the detail struct using that size. If the
        /// first call succeeds or the second fails, null comes back.
        /// </summary>
        private static string GetDevicePath(IntPtr hInfoSet, ref WinAPIs.DeviceInterfaceData oInterface)
        {
            uint nRequiredSize = 0;
            if (!WinAPIs.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref nRequiredSize, IntPtr.Zero))
            {
                WinAPIs.DeviceInterfaceDetailData oDetail = new WinAPIs.DeviceInterfaceDetailData();
                // The detail struct's size field must hold the value the API expects for the
                // process's pointer width, not the marshaled struct size, or the second call is
                // rejected.
                if (IntPtr.Size == 8) // for 64 bit operating systems
                {
                    oDetail.Size = 8;
                }
                else
                {
                    oDetail.Size = 5;
                }
                if (WinAPIs.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref oDetail, nRequiredSize, ref nRequiredSize, IntPtr.Zero))
                {
                    return oDetail.DevicePath;
                }
            }
            return null;
        }
        public static bool IsHidDevicePresented(int nVid, int nPid)
        {
            // Builds the substring searched for in device paths, with four lowercase hex digits
            // for each ID: vid 0x12AB and pid 0x42 give "vid_12ab&pid_0042". The search below
            // ignores case.
            string sDeviceInterface = string.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPid);

            Guid gHid = HIDGuid;
            bool bResult = false;
            // Limits the set to devices that are currently present and expose a HID device
            // interface, so devices that are no longer attached are not matched.
            IntPtr hInfoSet = WinAPIs.SetupDiGetClassDevs(ref gHid, null, IntPtr.Zero, (uint)(WinAPIs.DiGetClassFlags.DIGCF_PRESENT | WinAPIs.DiGetClassFlags.DIGCF_DEVICEINTERFACE));
            if (hInfoSet != WinAPIs.InvalidHandleValue)
            {
                try
                {
                    WinAPIs.DeviceInterfaceData oInterface = new WinAPIs.DeviceInterfaceData();
                    // The API requires this size field to be set before enumeration. The same
                    // struct is reused for every index.
                    oInterface.Size = Marshal.SizeOf(oInterface);
                    // The loop ends when enumeration returns false, which happens once the index
                    // passes the last interface, or at the first matching path.
                    for (int nDeviceIndex = 0; WinAPIs.SetupDiEnumDeviceInterfaces(hInfoSet, IntPtr.Zero, ref gHid, (uint)nDeviceIndex, ref oInterface); ++nDeviceIndex)
                    {
                        string sMatchingDevicePath = GetDevicePath(hInfoSet, ref oInterface);
                        // An interface whose path cannot be read is skipped.
                        if (sMatchingDevicePath != null && sMatchingDevicePath.IndexOf(sDeviceInterface, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            bResult = true;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the search with bResult unchanged, which is still false
                    // because a match breaks out at once.
                    log.Fatal(ex.ToString());
                }
                finally
                {
                    // Runs on every exit from the try, so the set is released after a match, an
                    // exception, or a finished loop.
                    WinAPIs.SetupDiDestroyDeviceInfoList(hInfoSet);
                }
            }
            else
            {
                log.Fatal("Got invalid handle from SetupDiGetClassDevs(... ");
            }
            log.Debug(string.Format("Target GV: {0} {1}Found", sDeviceInterface, bResult ? string.Empty : "Not "));
            return bResult;
        }

        /// <summary>
        /// Stops at the first present model. Each check re-enumerates all HID interfaces, so with
        /// no device attached the nine rows cost nine full enumerations.
        /// </summary>
        internal static bool IsAnyPenTabletDeviceExisted()
        {
            bool _isExisted = false;
            foreach(var _info in _ModelInfo)
            {
                if(IsHidDevicePresented(_info.VID, _info.PID))
                {
                    _isExisted = true;
                    break;
                }
            }
            return _isExisted;
        }

        /// <summary>
        /// Returns the first row in _ModelInfo order whose device is present, or null when none is,
        /// so callers must handle null.
        /// </summary>
        internal static GemViewModel GetGemViewModel()
        {
            GemViewModel _best_fit = null;
            foreach (var _info in _ModelInfo)
            {
                if (IsHidDevicePresented(_info.VID, _info.PID))
                {
                    _best_fit = _info;
                    break;
                }
            }
            return _best_fit;
        }
    }

    /// <summary>
    /// Plain data record of one supported model: its USB IDs, a display name and a writable area
    /// size.
    /// </summary>
    internal class GemViewModel
    {
        public int VID;
        public int PID;
        public string ModelName;
        public System.Drawing.Size WritableArea;// Compare device report from libwacom: https://github.com/linuxwacom/libwacom/blob/master/data/wacom.c#L1823-L1855
        public GemViewModel(int vid, int pid, string name, System.Drawing.Size size)
        {
            VID = vid;
            PID = pid;
            ModelName = name;
            WritableArea = size;
        }
    }
}
