/*
 * These are Win32 declarations and marshalled structures for the tablet code, in independent
 * groups. They cover synthesized mouse input, listing active display paths and their target names,
 * listing display devices and reading or changing their modes, finding a monitor's DPI,
 * enumerating HID device interfaces through SetupAPI, and reading session details through wtsapi32
 * or wfapi. A last group captures screens and windows with GDI. Each enum names only some of the
 * Win32 values; other values returned by Windows still fit the type, just without a name. Several
 * calls must run in pairs or sequences, such as sizing then querying, getting then freeing, or
 * creating then deleting, and the comments below give those orders.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// Win32 declarations used by the tablet layer: displays, HID enumeration, sessions, the mouse
    /// and GDI capture.
    /// </summary>
    internal static class WinAPIs
    {
        #region mouse (user32)

        internal const uint MOUSEEVENTF_MOVE = 0x0001;
        internal const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
        internal const uint MOUSEEVENTF_LEFTUP = 0x0004;
        internal const uint MOUSEEVENTF_RIGHTDOWN = 0x0008;
        internal const uint MOUSEEVENTF_RIGHTUP = 0x0010;
        /// <summary>
        /// Flags combine with |. With MOUSEEVENTF_ABSOLUTE, dx and dy are normalized to 0..65535
        /// across the primary screen, so x = 960 on a 1920-pixel screen becomes 960 * 65535 / 1920
        /// ≈ 32767; without it they are relative moves.
        /// </summary>
        internal const uint MOUSEEVENTF_ABSOLUTE = 0x8000;

        /// <summary>
        /// Returns nothing, so a rejected event cannot be detected here.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern void mouse_event(uint dwFlags, int dx, int dy, uint dwData, UIntPtr dwExtraInfo);

        #endregion

        #region display configuration (user32)

        /// <summary>
        /// Compared with the int results of the three display-configuration calls below, which
        /// return Win32 error codes rather than a BOOL.
        /// </summary>
        internal const int ERROR_SUCCESS = 0;

        /// <summary>
        /// A 64-bit adapter identifier split into halves; two adapters are the same only when both
        /// halves match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        internal enum QUERY_DEVICE_CONFIG_FLAGS : uint
        {
            /// <summary>
            /// With this flag QueryDisplayConfig returns only the paths now active, and its
            /// currentTopologyId must be IntPtr.Zero.
            /// </summary>
            QDC_ONLY_ACTIVE_PATHS = 0x00000002,
        }

        internal enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
        {
            /// <summary>
            /// Put in header.type when asking DisplayConfigGetDeviceInfo for a
            /// DISPLAYCONFIG_TARGET_DEVICE_NAME.
            /// </summary>
            DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2,
        }

        internal enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
        {
            /// <summary>
            /// Mode entries of this type carry targetMode; source entries, which have no name here,
            /// carry sourceMode.
            /// </summary>
            DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 2,
        }

        /// <summary>
        /// size must hold the size of the whole request structure, not the header alone, and
        /// adapterId with id come from a path's targetInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        /// <summary>
        /// The names are fixed buffers of 64 and 128 UTF-16 characters; the marshaller cuts each
        /// string at its first null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        /// <summary>
        /// A frequency as a fraction: 60000 / 1001 is about 59.94 Hz, so the Denominator must be
        /// checked for zero before dividing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_RATIONAL
        {
            public uint Numerator;
            public uint Denominator;
        }

        /// <summary>
        /// modeInfoIdx indexes the mode array returned by the same QueryDisplayConfig call and
        /// means nothing outside it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public uint scanLineOrdering;
            /// <summary>
            /// A Win32 BOOL kept as int: nonzero means true.
            /// </summary>
            public int targetAvailable;
            public uint statusFlags;
        }

        /// <summary>
        /// One active connection from a source to a target.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_2DREGION
        {
            public uint cx;
            public uint cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
        {
            public ulong pixelRate;
            public DISPLAYCONFIG_RATIONAL hSyncFreq;
            public DISPLAYCONFIG_RATIONAL vSyncFreq;
            public DISPLAYCONFIG_2DREGION activeSize;
            public DISPLAYCONFIG_2DREGION totalSize;
            public uint videoStandard;
            public uint scanLineOrdering;
        }

        /// <summary>
        /// position is the source's top-left on the virtual desktop, where the primary display sits
        /// at (0,0); POINT is the struct declared in this class.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DISPLAYCONFIG_SOURCE_MODE
        {
            public uint width;
            public uint height;
            public uint pixelFormat;
            public POINT position;
        }

        /// <summary>
        /// The explicit offsets reproduce the native union at offset 16. targetMode spans 48 bytes
        /// (8 + 8 + 8 + 8 + 8 + 4 + 4), so each element takes 64 bytes, and only the member
        /// matching infoType holds valid data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct DISPLAYCONFIG_MODE_INFO
        {
            [FieldOffset(0)]
            public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
            [FieldOffset(4)]
            public uint id;
            [FieldOffset(8)]
            public LUID adapterId;
            [FieldOffset(16)]
            public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetMode;
            [FieldOffset(16)]
            public DISPLAYCONFIG_SOURCE_MODE sourceMode;
        }

        /// <summary>
        /// Call this first with the same flags, allocate arrays of the returned counts, then call
        /// QueryDisplayConfig. If the configuration changes between the two calls,
        /// QueryDisplayConfig fails with ERROR_INSUFFICIENT_BUFFER and the pair must be repeated.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        /// <summary>
        /// On return both counts hold the number of entries actually written, which can be fewer
        /// than the arrays' lengths.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathInfoArray,
            ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        internal static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

        #endregion

        #region display devices and settings (user32)

        /// <summary>
        /// Passed as the mode number to read the mode in use instead of enumerating the supported
        /// modes.
        /// </summary>
        internal const int ENUM_CURRENT_SETTINGS = -1;

        [Flags]
        internal enum DisplayDeviceStateFlags : int
        {
            AttachedToDesktop = 0x1,
            PrimaryDevice = 0x4,
            Remote = 0x4000000,
        }

        /// <summary>
        /// cb must hold Marshal.SizeOf of this struct before every call or the call fails; in this
        /// ANSI layout that is 4 + 32 + 128 + 4 + 128 + 128 = 424 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct DISPLAY_DEVICE
        {
            [MarshalAs(UnmanagedType.U4)]
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            [MarshalAs(UnmanagedType.U4)]
            public DisplayDeviceStateFlags StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// Bits of DEVMODE.dmFields naming which members a mode change applies; moving a display
        /// means setting dmPositionX, dmPositionY and DM_POSITION.
        /// </summary>
        [Flags]
        internal enum DMFlags : int
        {
            DM_POSITION = 0x00000020,
            DM_DISPLAYORIENTATION = 0x00000080,
            DM_PELSWIDTH = 0x00080000,
            DM_PELSHEIGHT = 0x00100000,
        }

        /// <summary>
        /// Declared in its display shape only: dmPositionX through dmDisplayFixedOutput overlay
        /// printer fields in the native union. dmSize must hold Marshal.SizeOf of this struct, 156
        /// bytes in this ANSI layout, before EnumDisplaySettingsEx fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public DMFlags dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [Flags]
        internal enum ChangeDisplaySettingsFlags : uint
        {
            /// <summary>
            /// CDS_UPDATEREGISTRY | CDS_NORESET stores a change without applying it, so several
            /// displays can be rearranged and then applied together by one call of the IntPtr
            /// overload with a null device and IntPtr.Zero.
            /// </summary>
            CDS_UPDATEREGISTRY = 0x00000001,
            CDS_NORESET = 0x10000000,
        }

        internal enum DISP_CHANGE : int
        {
            /// <summary>
            /// Only success is named; any other value means the change was not made.
            /// </summary>
            Successful = 0,
        }

        internal enum SystemMetric : int
        {
            /// <summary>
            /// Sizes of the primary display in pixels; a process that is not DPI aware receives
            /// scaled values.
            /// </summary>
            SM_CXSCREEN = 0,
            SM_CYSCREEN = 1,
        }

        /// <summary>
        /// iDevNum counts up from 0 until false comes back; a null lpDevice lists adapters, while
        /// an adapter's DeviceName lists the monitors on it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern bool EnumDisplaySettingsEx(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        /// <summary>
        /// This overload passes IntPtr.Zero for the mode, which applies the changes stored before
        /// with CDS_NORESET.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric smIndex);

        #endregion

        #region monitors and DPI (user32, shcore)

        internal enum MonitorOptions : uint
        {
            /// <summary>
            /// With this flag MonitorFromPoint never returns a null handle, even for a point
            /// outside every monitor.
            /// </summary>
            MONITOR_DEFAULTTONEAREST = 0x00000002,
        }

        /// <summary>
        /// Effective is the DPI scaling uses, for example 144 at 150 % (96 × 1.5).
        /// </summary>
        internal enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        /// <summary>
        /// System.Drawing.Point has the same two-int layout as POINT and is passed by value.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr MonitorFromPoint([In] Point pt, [In] uint dwFlags);

        /// <summary>
        /// shcore.dll is missing before Windows 8.1, where the first call throws
        /// DllNotFoundException; the result is an HRESULT, 0 on success.
        /// </summary>
        [DllImport("shcore.dll")]
        internal static extern int GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, [Out] out uint dpiX, [Out] out uint dpiY);

        #endregion

        #region HID devices (hid, setupapi)

        /// <summary>
        /// SetupDiGetClassDevs signals failure with this value, not with IntPtr.Zero.
        /// </summary>
        internal static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        [Flags]
        internal enum DiGetClassFlags : uint
        {
            /// <summary>
            /// PRESENT skips devices that are not connected now; DEVICEINTERFACE makes the GUID an
            /// interface class, such as the one HidD_GetHidGuid gives.
            /// </summary>
            DIGCF_PRESENT = 0x00000002,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        /// <summary>
        /// Size must hold Marshal.SizeOf of this struct before each enumeration call: 32 in a
        /// 64-bit process, 28 in a 32-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceData
        {
            public int Size;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Size must hold the native fixed part, not this whole struct: 8 in a 64-bit process and 6
        /// in a 32-bit one with Unicode strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        internal struct DeviceInterfaceDetailData
        {
            public int Size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        [DllImport("hid.dll")]
        internal static extern void HidD_GetHidGuid(out Guid gHid);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid gClass, [MarshalAs(UnmanagedType.LPStr)] string strEnumerator, IntPtr hParent, uint nFlags);

        /// <summary>
        /// nIndex counts up from 0 until false comes back with Marshal.GetLastWin32Error equal to
        /// ERROR_NO_MORE_ITEMS (259); SetLastError makes that error readable.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr lpDeviceInfoSet, IntPtr nDeviceInfoData, ref Guid gClass, uint nIndex, ref DeviceInterfaceData oInterfaceData);

        /// <summary>
        /// Called first with a null buffer and size 0 only to learn nRequiredSize; that call
        /// reports failure even when it sets the size.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr lpDeviceInfoSet, ref DeviceInterfaceData oInterfaceData, IntPtr lpDeviceInterfaceDetailData,
            uint nDeviceInterfaceDetailDataSize, ref uint nRequiredSize, IntPtr lpDeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr lpDeviceInfoSet, ref DeviceInterfaceData oInterfaceData, ref DeviceInterfaceDetailData oDetailData,
            uint nDeviceInterfaceDetailDataSize, ref uint nRequiredSize, IntPtr lpDeviceInfoData);

        /// <summary>
        /// Each set from SetupDiGetClassDevs must be released here, also when the enumeration stops
        /// early.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern int SetupDiDestroyDeviceInfoList(IntPtr lpInfoSet);

        #endregion

        #region sessions (wtsapi32, wfapi)

        /// <summary>
        /// -1 names the calling process's session, and a zero server handle names the local
        /// machine.
        /// </summary>
        internal const int WTS_CURRENT_SESSION = -1;
        internal static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        internal const uint AF_INET = 2;

        internal enum WTS_INFO_CLASS
        {
            WTSUserName = 5,
            WTSClientAddress = 14,
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WTS_CLIENT_ADDRESS
        {
            public uint AddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }

        /// <summary>
        /// Values follow declaration order, 0 to 4, and are compared with the int from
        /// WFGetActiveProtocol.
        /// </summary>
        internal enum WF_PROTOCOL
        {
            WFProtocolNone = 0,
            WFProtocolICA,
            WFProtocolRDP,
            WFProtocolPCoIP,
            WFProtocolBlast,
        }

        internal enum WF_INFO_CLASS
        {
            WFClientAddress = 14,
        }

        /// <summary>
        /// The system allocates ppBuffer; it must be freed with WTSFreeMemory, and with
        /// CharSet.Ansi a user name comes back as a null-terminated ANSI string.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll")]
        internal static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// The plain names load wfapi.dll for a 32-bit process and the 64 suffixed names load
        /// wfapi64.dll for a 64-bit one. The process bitness picks the pair, and a buffer must be
        /// freed by the WFFreeMemory of the same library that returned it.
        /// </summary>
        [DllImport("wfapi.dll", EntryPoint = "WFGetActiveProtocol")]
        internal static extern int WFGetActiveProtocol(int sessionId);

        [DllImport("wfapi64.dll", EntryPoint = "WFGetActiveProtocol")]
        internal static extern int WFGetActiveProtocol64(int sessionId);

        [DllImport("wfapi.dll", EntryPoint = "WFQuerySessionInformationA", CharSet = CharSet.Ansi)]
        internal static extern bool WFQuerySessionInformation(IntPtr hServer, int sessionId, WF_INFO_CLASS infoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wfapi64.dll", EntryPoint = "WFQuerySessionInformationA", CharSet = CharSet.Ansi)]
        internal static extern bool WFQuerySessionInformation64(IntPtr hServer, int sessionId, WF_INFO_CLASS infoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wfapi.dll", EntryPoint = "WFFreeMemory")]
        internal static extern void WFFreeMemory(IntPtr pMemory);

        [DllImport("wfapi64.dll", EntryPoint = "WFFreeMemory")]
        internal static extern void WFFreeMemory64(IntPtr pMemory);

        #endregion

        #region GDI capture (gdi32, user32)

        internal enum TernaryRasterOperations : uint
        {
            /// <summary>
            /// SRCCOPY copies the source pixels; WHITENESS paints the destination white and ignores
            /// the source.
            /// </summary>
            SRCCOPY = 0x00CC0020,
            WHITENESS = 0x00FF0062,
        }

        /// <summary>
        /// Right and Bottom lie just outside the area, so width is Right - Left: 100 to 740 gives
        /// 640.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// A DC from CreateDC or CreateCompatibleDC is freed with DeleteDC, while one from
        /// GetWindowDC goes back through ReleaseDC.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Ansi)]
        internal static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        /// <summary>
        /// The bitmap must be made compatible with the screen or window DC, not with the memory DC,
        /// whose initial bitmap is one monochrome pixel.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// Returns the object previously selected, which should be selected back so the bitmap can
        /// be deleted once it is no longer selected.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        internal static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Covers the whole window including its frame; GetClientRect with ClientToScreen gives the
        /// client area in screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Left and Top always come back 0, so the rectangle gives the client area's size.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        /// <summary>
        /// Asks the window to draw itself into hdcBlt, so covered windows can be captured too; 0
        /// takes the whole window and 1 only the client area.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        #endregion
    }
}
