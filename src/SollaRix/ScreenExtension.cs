/*
 * Extension methods on WinForms Screen that look up a monitor's friendly name, read its DPI values
 * and rescale its bounds. For the name, the code asks Windows for the active display paths and
 * modes, then reads the device path and friendly name of every target mode. DeviceFriendlyName
 * then gets the screen's monitor device ID from EnumDisplayDevices and returns the name whose path
 * matches. The three DPI methods resolve the monitor from a point just inside the screen's
 * top-left corner. GetConfigurationBounds rescales the bounds against a size from GemViewDisplay.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.Generic;

namespace SollaRix
{
    using System.Runtime.InteropServices.ComTypes;

    [ComVisible(false)]
    public static class ScreenExtension
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fills a DISPLAYCONFIG_TARGET_DEVICE_NAME request for one adapter and target pair;
        /// header.size must hold the struct's marshalled size for the call to accept it, and any
        /// non-success code is thrown as a Win32Exception.
        /// </summary>
        private static (string monitorID, string monitorFriendlyName) MonitorDeviceIDAndFriendlyName(WinAPIs.LUID adapterId, uint targetId)
        {
            WinAPIs.DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName = new WinAPIs.DISPLAYCONFIG_TARGET_DEVICE_NAME();
            deviceName.header.size = (uint)Marshal.SizeOf(typeof(WinAPIs.DISPLAYCONFIG_TARGET_DEVICE_NAME));
            deviceName.header.adapterId = adapterId;
            deviceName.header.id = targetId;
            deviceName.header.type = WinAPIs.DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME;

            int err = WinAPIs.DisplayConfigGetDeviceInfo(ref deviceName);
            if (err != WinAPIs.ERROR_SUCCESS)
                throw new Win32Exception(err);

            return ( deviceName.monitorDevicePath, deviceName.monitorFriendlyDeviceName );
        }

        /// <summary>
        /// Because this is a yield iterator, nothing runs until the caller enumerates it, so any
        /// Win32Exception surfaces inside the caller's foreach.
        /// </summary>
        private static IEnumerable<(string monitorID, string monitorFriendlyName)> GetAllMonitorsFriendlyNames()
        {
            uint numPaths, numModes;
            int err = 0;

            err = WinAPIs.GetDisplayConfigBufferSizes(WinAPIs.QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, out numPaths, out numModes);
            if (err != WinAPIs.ERROR_SUCCESS)
                throw new Win32Exception(err);
            // The counts are unsigned, so this only catches zero; a zero count of paths or modes
            // is thrown as an error rather than yielding nothing.
            if (numModes <= 0 || numPaths <= 0)
                throw new Win32Exception(87);

            var paths = new WinAPIs.DISPLAYCONFIG_PATH_INFO[numPaths];
            var displayModes = new WinAPIs.DISPLAYCONFIG_MODE_INFO[numModes];

            // The counts are passed by ref and may be lowered to the number actually written, and
            // the loop below uses that updated numModes.
            err = WinAPIs.QueryDisplayConfig(WinAPIs.QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, ref numPaths, paths, ref numModes, displayModes, IntPtr.Zero);
            if (err != WinAPIs.ERROR_SUCCESS)
                throw new Win32Exception(err);

            // Source-mode entries are skipped; each target entry costs one
            // DisplayConfigGetDeviceInfo call, and a failure there aborts the rest of the
            // enumeration.
            for (int i = 0; i < numModes; i++)
            {
                if (displayModes[i].infoType == WinAPIs.DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_TARGET)
                    yield return MonitorDeviceIDAndFriendlyName(displayModes[i].adapterId, displayModes[i].id);
            }
        }

        /// <summary>
        /// Returns the first friendly name whose monitor path matches the screen's device ID,
        /// ignoring case, or null when nothing matches or any step throws.
        /// </summary>
        public static string DeviceFriendlyName(this Screen screen)
        {
            try
            {
                // Only an iterator is created here; the display queries run when the foreach below
                // starts.
                var monitors = GetAllMonitorsFriendlyNames();
                WinAPIs.DISPLAY_DEVICE d = new WinAPIs.DISPLAY_DEVICE();
                d.cb = Marshal.SizeOf(d);
                WinAPIs.EnumDisplayDevices(screen.DeviceName, 0, ref d, 0x00000001);

                foreach (var kv in monitors)
                {
                    var monitorID = kv.monitorID;
                    var monitorName = kv.monitorFriendlyName;

                    if (string.Equals(d.DeviceID, monitorID, StringComparison.OrdinalIgnoreCase ))
                        return monitorName;
                }

                // The null-conditional covers a null screen, which otherwise throws at
                // EnumDisplayDevices and is logged with "N/A" in the catch.
                log.Debug($"No display friendly name found for DeviceName: '{screen?.DeviceName ?? "N/A"}'" );
            }
            catch (Exception e)
            {
                log.Error($"Exception for DeviceName: '{screen?.DeviceName ?? "N/A"}'; Msg: {e.Message}");
            }

            return null;
        }

        public static void GetEffectiveDpi(this Screen screen, out uint dpiX, out uint dpiY)
        {
            // The point is one pixel inside the top-left corner so it falls on this screen, and
            // MONITOR_DEFAULTTONEAREST picks the nearest monitor if it does not.
            WinAPIs.GetDpiForMonitor(WinAPIs.MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), (uint)WinAPIs.MonitorOptions.MONITOR_DEFAULTTONEAREST), WinAPIs.DpiType.Effective, out dpiX, out dpiY);
        }

        public static void GetAngularDpi(this Screen screen, out uint dpiX, out uint dpiY)
        {
            WinAPIs.GetDpiForMonitor(WinAPIs.MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), (uint)WinAPIs.MonitorOptions.MONITOR_DEFAULTTONEAREST), WinAPIs.DpiType.Angular, out dpiX, out dpiY);
        }

        public static void GetRawDpi(this Screen screen, out uint dpiX, out uint dpiY)
        {
            WinAPIs.GetDpiForMonitor(WinAPIs.MonitorFromPoint(new Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), (uint)WinAPIs.MonitorOptions.MONITOR_DEFAULTTONEAREST), WinAPIs.DpiType.Raw, out dpiX, out dpiY);
        }

        /// <summary>
        /// Each axis is rescaled only when its bounds size is positive and differs from the display
        /// size, which also avoids dividing by zero. Example: X=1920 and Width=1536 against a
        /// display width of 1920 give x = 1920*1920/1536 = 2400 and width 1920; integer division
        /// truncates.
        /// </summary>
        public static Rectangle GetConfigurationBounds( this Screen screen )
        {
            var x = screen.Bounds.X;
            var y = screen.Bounds.Y;
            var width = screen.Bounds.Width;
            var height = screen.Bounds.Height;

            var displaySize = GemViewDisplay.GetDisplaySize(screen.DeviceName);

            if (screen.Bounds.Width > 0 && screen.Bounds.Width != displaySize.Width)
            {
                x = (screen.Bounds.X * displaySize.Width) / screen.Bounds.Width;
                width = displaySize.Width;
            }
            if (screen.Bounds.Height > 0 && screen.Bounds.Height != displaySize.Height)
            {
                y = (screen.Bounds.Y * displaySize.Height) / screen.Bounds.Height;
                height = displaySize.Height;
            }

            return new Rectangle(x, y, width, height);
        }
    }
}
