/*
 * Picks one Windows display adapter as the tablet display and caches its name, device strings,
 * state flags, bounds, working area, orientation and resolution. The constructor runs an ordered
 * chain of selection rules over EnumDisplayDevices, Screen.AllScreens and screen friendly names,
 * stops at the first rule that yields a name, and then fills the fields for that adapter.
 * StartDisplayChangingEvent runs a background thread that waits on a machine-wide named event;
 * each time the event is signalled, the thread reads the configured display name from Settings,
 * calls UpdateDisplayInfo and raises GemViewDisplayChangedEvent. The Enable setter detaches or
 * reattaches the chosen adapter through ChangeDisplaySettingsEx, and static members report the
 * primary display mode and pixel-level bounds for every screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using log4net;

namespace SollaRix
{
    /// <summary>
    /// Information about the display of the GemView tablet.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class GemViewDisplay
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type and shared by static
        /// and instance members.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fixed text that the Description property returns; the adapter string read during
        /// detection is kept separately in _dDescription.
        /// </summary>
        private const string EVRINEX_DESC = "Evrinex GemView Tablet Display";

        /// <summary>
        /// Last mode that EnumDisplaySettingsEx read for the chosen adapter, filled by the
        /// constructor and by UpdateDisplayInfo; the Enable setter reuses it as the mode to restore
        /// when it reattaches the display.
        /// </summary>
        private WinAPIs.DEVMODE _devMode;  

        #region Event

        /// <summary>
        /// The Global\ prefix puts the event in the machine-wide kernel namespace, so a process in
        /// another session can signal it; the worker thread either creates it or opens it by this
        /// name.
        /// </summary>
        private const string DISPLAYCHANGED_EVENT_NAME = @"Global\EvrinexTabletDisplayChanged";
        /// <summary>
        /// Serves as the wait timeout, so the worker notices a stop request within about this many
        /// milliseconds, and also as the pause before each retry to obtain the event.
        /// </summary>
        private const int DISPLAYCHANGED_EVENT_IDLE_MS = 100;

        /// <summary>
        /// Null means no watcher exists; StartDisplayChangingEvent treats any non-null value as
        /// already started, and StopDisplayChangingEvent sets it back to null.
        /// </summary>
        private Thread _ThreadTargetDisplayChanged = null;
        private bool _bThreadTargetDisplayChangedRunning = false;
        /// <summary>
        /// Raised on the worker thread, not on a UI thread, after UpdateDisplayInfo has run, with
        /// the display name read from Settings.
        /// </summary>
        public event GemViewDisplayChangedHandler GemViewDisplayChangedEvent;

        /// <summary>
        /// Update the display information    
        /// </summary>
        /// <param name="selectedDisplayName"></param>
        private void UpdateDisplayInfo(string selectedDisplayName)
        {
            // Nothing happens when the requested name equals the current one, ignoring case, so a
            // repeated signal for the same display leaves every field untouched.
            if (!_dName.Equals(selectedDisplayName, StringComparison.OrdinalIgnoreCase))
            {
                bool bRet = true;

                WinAPIs.DISPLAY_DEVICE displayDevice = new WinAPIs.DISPLAY_DEVICE();
                log.Debug(string.Format("Updating the info from display '{0}' to '{1}'", _dName, selectedDisplayName));
                
                // Get display information    
                displayDevice.cb = Marshal.SizeOf(displayDevice);
                // cb above and dmSize here must hold the marshalled structure sizes before the
                // Win32 calls read the structures.
                _devMode.dmSize = (short)Marshal.SizeOf(_devMode);

                // The adapter is looked up by its name among all adapters; passing the name to
                // EnumDisplayDevices would return its monitor instead.
                bRet = false;
                // The !bRet test comes first, so after a match the loop ends without another
                // EnumDisplayDevices call and displayDevice still holds the matched adapter.
                // Example: a match at index 2 sets bRet, i becomes 3, and !bRet short-circuits the
                // call.
                for (uint i = 0; !bRet && WinAPIs.EnumDisplayDevices(null, i, ref displayDevice, 0); i++)
                {
                    bRet = string.Equals(displayDevice.DeviceName, selectedDisplayName, StringComparison.OrdinalIgnoreCase);
                }
                if (!bRet) { log.Debug(string.Format("EnumDisplayDevices lists no display '{0}'", selectedDisplayName)); }

                // ENUM_CURRENT_SETTINGS asks for the mode in use now; the call is made only when
                // the adapter was found, and either failure returns before _dName or any other
                // display field changes, so a later signal for the same name tries again.
                if (bRet) { bRet = WinAPIs.EnumDisplaySettingsEx(selectedDisplayName, WinAPIs.ENUM_CURRENT_SETTINGS, ref _devMode, 0); }
                if (!bRet) { log.Debug(string.Format("Failed calling EnumDisplaySettingsEx('{0}', ...)", selectedDisplayName)); return; }

                // Bounds and working area come from WinForms; if no Screen carries this name, the
                // previous bounds stay while the other fields switch to the new adapter.
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                foreach (System.Windows.Forms.Screen s in screens)
                {
                    if (s.DeviceName.Equals(selectedDisplayName, StringComparison.OrdinalIgnoreCase))
                    {
                        _dBound = s.Bounds;
                        _dWorkingArea = s.WorkingArea;
                    }
                }

                //Update the information    
                _dName = selectedDisplayName;
                _dDescription = displayDevice.DeviceString;
                _dID = displayDevice.DeviceID;
                _dRegistryKey = displayDevice.DeviceKey;
                // State is rebuilt from scratch: either AttachedToDesktop or none, then Remote and
                // PrimaryDevice are OR-ed in, so no flag from the previous display carries over.
                if ((displayDevice.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0)
                    _dState = DisplayState.AttachedToDesktop;
                else
                    _dState = 0;
                if ((displayDevice.StateFlags & WinAPIs.DisplayDeviceStateFlags.Remote) != 0)
                    _dState |= DisplayState.Remote;
                if ((displayDevice.StateFlags & WinAPIs.DisplayDeviceStateFlags.PrimaryDevice) != 0)
                    _dState |= DisplayState.PrimaryDevice;

                // Orientation changes only when the driver marks the field valid and the value is
                // a defined DisplayOrientation member; otherwise the earlier value stays.
                if ((_devMode.dmFields & WinAPIs.DMFlags.DM_DISPLAYORIENTATION) == WinAPIs.DMFlags.DM_DISPLAYORIENTATION
                    && Enum.IsDefined(typeof(DisplayOrientation), _devMode.dmDisplayOrientation))
                    _dOrientation = (DisplayOrientation)_devMode.dmDisplayOrientation;

                // Resolution likewise needs both width and height flagged; if either flag is
                // missing, the old resolution is kept even though the name has changed.
                if ((_devMode.dmFields & WinAPIs.DMFlags.DM_PELSWIDTH) == WinAPIs.DMFlags.DM_PELSWIDTH
                    && (_devMode.dmFields & WinAPIs.DMFlags.DM_PELSHEIGHT) == WinAPIs.DMFlags.DM_PELSHEIGHT)
                {
                    _resolution.Width = _devMode.dmPelsWidth;
                    _resolution.Height = _devMode.dmPelsHeight;
                }

                log.Debug("Display info has been updated");
            }
        }
        #endregion

        #region Data member
        // Information of display    
        private string _dName = string.Empty;
        /// <summary>
        /// Until detection succeeds these hold empty strings, an attached state, empty rectangles,
        /// zero resolution and LandscapeFlipped orientation; if no rule picks a display, they keep
        /// these values.
        /// </summary>
        private string _dDescription = string.Empty;
        private string _dID = string.Empty;
        private string _dRegistryKey = string.Empty;
        private DisplayState _dState = DisplayState.AttachedToDesktop;
        private Rectangle _dBound = new Rectangle(0, 0, 0, 0);
        private Rectangle _dWorkingArea = new Rectangle(0, 0, 0, 0);
        private DisplayOrientation _dOrientation = DisplayOrientation.LandscapeFlipped;
        private Size _resolution = new Size(0, 0);
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Constructor. 
        /// </summary>
        public GemViewDisplay() 
        {
            // Every adapter visited by the second enumeration is queued, so rules 4 to 7 can look
            // at them again without enumerating once more; 5 is only the starting capacity.
            Queue<WinAPIs.DISPLAY_DEVICE> deviceQueue = new Queue<WinAPIs.DISPLAY_DEVICE>(5);
            WinAPIs.DISPLAY_DEVICE dd = new WinAPIs.DISPLAY_DEVICE();
            uint i = 0;
            string selectedDeviceName = string.Empty;

            // Each m-variable records the first non-primary attached display whose Screen bounds
            // equal one fixed size: m10 1280x800, m7 1024x600, m16 1366x768, and the p variants
            // the same sizes swapped. secondScreen records the first non-primary attached display
            // of any size.
            string m10 = string.Empty;
            string m7 = string.Empty;
            string m16 = string.Empty;
            string m10p = string.Empty;
            string m7p = string.Empty;
            string m16p = string.Empty;            
            string secondScreen = string.Empty;

            _dName = string.Empty;

            // Rule 1 check if it was configured by Settings.GemViewDisplayName
            selectedDeviceName = Settings.GemViewDisplayName; 
            // Rule 1 accepts the configured name only if EnumDisplayDevices still lists an adapter
            // with that name, ignoring case; otherwise detection falls through to the later rules.
            if (!string.IsNullOrEmpty(selectedDeviceName))
            {
                dd.cb = Marshal.SizeOf(dd);
                for (i = 0; WinAPIs.EnumDisplayDevices(null, i, ref dd, 0); i++)
                {
                    if (selectedDeviceName.Equals(dd.DeviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        _dName = selectedDeviceName;
                        log.Debug(string.Format("First rule: {0}", _dName));
                        break;
                    }
                }
            }

            // Rule 2 check if it's a GemView by device ID        
            dd.cb = Marshal.SizeOf(dd);
            // This pass always visits every adapter, even after a rule has chosen one, because
            // each adapter must be queued; rule 2 and the pre-scan act only while _dName is empty,
            // so after rule 1 succeeds all the m-variables stay empty.
            for (i = 0; WinAPIs.EnumDisplayDevices(null, i, ref dd, 0); i++)
            {
                if (string.IsNullOrEmpty(_dName))
                {
                    // Rule 2 matches the Win32 device ID against two fixed USB ID prefixes with a
                    // case-sensitive StartsWith; an adapter that matches is not pre-scanned.
                    if (dd.DeviceID.StartsWith(@"USB\VID_17E9&PID_03C2") ||
                        dd.DeviceID.StartsWith(@"USB\VID_17E9&PID_04AB"))
                    {
                        _dName = dd.DeviceName;
                        log.Debug(string.Format("Second rule: {0}", _dName));
                    }
                    #region Pre-scan
                    /* Obtain a non-primary display (which is attached to desktop), in the majority of use cases, 
                     * third rule should return at the first non-primary display attached */
                    else if ((dd.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0
                         && (dd.StateFlags & WinAPIs.DisplayDeviceStateFlags.PrimaryDevice) == 0)
                    {
                        // Only the first qualifying adapter becomes secondScreen, but each
                        // qualifying adapter is still checked against the sizes below, so a later
                        // adapter can fill an m-variable.
                        if (string.IsNullOrEmpty(secondScreen))
                        {
                            log.Debug(string.Format("3rd rule pre-scan: Found the first non-primary display '{0}'", dd.DeviceName));
                            secondScreen = dd.DeviceName;
                        }
                        // Adapters are matched to WinForms screens by device name, ignoring case;
                        // an adapter with no Screen entry records no size.
                        foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                        {
                            log.Debug(string.Format("3rd rule pre-scan: The device.DeviceName: '{0}' and AllScreen[].DeviceName: '{1}",                                    dd.DeviceName, s.DeviceName));
                            if (s.DeviceName.Equals(dd.DeviceName, StringComparison.OrdinalIgnoreCase))
                            {
                                // Each size test fills its variable only while that variable is
                                // empty, so with two 1280x800 non-primary displays the first one
                                // enumerated is kept.
                                if (string.IsNullOrEmpty(m10) && s.Bounds.Width == 1280 && s.Bounds.Height == 800)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan: found GemView 10 '{0}'", dd.DeviceName));
                                    m10 = dd.DeviceName;
                                }

                                if (string.IsNullOrEmpty(m7) && s.Bounds.Width == 1024 && s.Bounds.Height == 600)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan: found GemView 7 '{0}'", dd.DeviceName));
                                    m7 = dd.DeviceName;
                                }

                                if (string.IsNullOrEmpty(m16) && s.Bounds.Width == 1366 && s.Bounds.Height == 768)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan: found GemView 16 '{0}'", dd.DeviceName));
                                    m16 = dd.DeviceName;
                                }

                                if (string.IsNullOrEmpty(m10p)
                                     && s.Bounds.Width == 800 && s.Bounds.Height == 1280)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan : found GemView 10 (portrait) '{0}'", dd.DeviceName));
                                    m10p = dd.DeviceName;
                                }

                                if (string.IsNullOrEmpty(m7p)
                                     && s.Bounds.Width == 600 && s.Bounds.Height == 1024)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan: found GemView 7 (portait) '{0}'", dd.DeviceName));
                                    m7p = dd.DeviceName;
                                }

                                if (string.IsNullOrEmpty(m16p)
                                     && s.Bounds.Width == 768 && s.Bounds.Height == 1366)
                                {
                                    log.Debug(string.Format("3rd rule pre-scan: found GemView 16 (portrait) '{0}'", dd.DeviceName));
                                    m16p = dd.DeviceName;
                                }
                            }
                        }
                    }
                    #endregion
                }              

                deviceQueue.Enqueue(dd);
            }

            // "GemView Plus": use screen friendly name (get from EDID info)
            if (string.IsNullOrEmpty(_dName))
            {
                // This step runs between rules 2 and 3 and looks at screens rather than adapters:
                // the first screen whose friendly name from ScreenExtension.DeviceFriendlyName
                // contains the fixed word, in any case, is chosen.
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    string friendlyName = ScreenExtension.DeviceFriendlyName(screen);
                    if (!string.IsNullOrEmpty(friendlyName) &&
                        friendlyName.IndexOf("Evrinex", 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        _dName = screen.DeviceName;
                        log.Debug(string.Format("2nd rule (Plus): Found '{0} has EDID name '{1}'", screen.DeviceName, friendlyName));
                        break;
                    }
                }
            }

            // Rule 3 use the first non-primary display, preferring one with a known GemView resolution
            #region case 3 & 5
            if (string.IsNullOrEmpty(_dName))
            {
                // Rule 3 starts from secondScreen and replaces it with a size match in the fixed
                // order m10, m10p, m16p, m16, m7, m7p. Example: a 1024x600 display enumerated
                // first and a 1366x768 one second make the first secondScreen, but m16 beats m7,
                // so _dName becomes the second. If secondScreen is empty, all m-variables are
                // empty too, and _dName stays empty.
                log.Debug(string.Format("Third rule: Apply to first non-primary display (default) '{0}'", secondScreen));
                _dName = secondScreen;

                if (!string.IsNullOrEmpty(m10))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView10 '{0}'", m10));
                    _dName = m10;
                }
                else if (!string.IsNullOrEmpty(m10p))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView10p '{0}'", m10p));
                    _dName = m10p;
                }
                else if (!string.IsNullOrEmpty(m16p))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView16p '{0}'", m16p));
                    _dName = m16p;
                }
                else if (!string.IsNullOrEmpty(m16))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView16 '{0}'", m16));
                    _dName = m16;
                }
                else if (!string.IsNullOrEmpty(m7))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView7 '{0}'", m7));
                    _dName = m7;
                }
                else if (!string.IsNullOrEmpty(m7p))
                {
                    log.Debug(string.Format("Third rule: Apply to GemView7p '{0}'", m7p));
                    _dName = m7p;
                }
            }
        

            // Rule 4 try to use single display
            if (string.IsNullOrEmpty(_dName) && deviceQueue.Count == 1)
            {
                // Rule 4 takes the only adapter when enumeration found exactly one, whatever its
                // flags.
                dd = deviceQueue.Peek();
                _dName = dd.DeviceName;
                log.Debug(string.Format("Fourth rule: {0}", _dName));
            }

            // Rule 5 obtain a non-primary display(which is attached to desktop), in the majority of use cases,
            //  this rule should return at the first non-primary display attached
            if (string.IsNullOrEmpty(_dName))
            {
                // Rule 5 picks the first queued adapter that is attached and not primary.
                foreach (WinAPIs.DISPLAY_DEVICE device in deviceQueue)
                {
                    if ((device.StateFlags & WinAPIs.DisplayDeviceStateFlags.PrimaryDevice) == 0 &&
                        (device.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0)
                    {
                        _dName = device.DeviceName;
                        log.Debug(string.Format("Fifth rule: {0}", _dName));
                        break;
                    }
                }
            }

            // Rule 6 obtain a display which is attached to desktop
            if (string.IsNullOrEmpty(_dName))
            {
                // Rule 6 drops the non-primary condition and accepts any attached adapter, which
                // can be the primary one.
                foreach (WinAPIs.DISPLAY_DEVICE device in deviceQueue)
                {

                    if ((device.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0)
                    {
                        _dName = device.DeviceName;
                        log.Debug(string.Format("Sixth rule: {0}", _dName));
                        break;
                    }
                }
            }
            #endregion

            // This one pass does two jobs. Rule 7 picks the first non-primary adapter in queue
            // order, attached or not, and the same iteration matches that name, so its fields are
            // filled at once. When an earlier rule has already chosen, the pass only locates that
            // adapter. If no queued adapter matches, description, ID, key, state and bounds keep
            // their defaults.
            foreach (WinAPIs.DISPLAY_DEVICE device in deviceQueue)
            {
                // Rule 7, the final option: any non primary display available
                if (string.IsNullOrEmpty(_dName) && (device.StateFlags & WinAPIs.DisplayDeviceStateFlags.PrimaryDevice) == 0)
                {
                    _dName = device.DeviceName;
                    log.Debug(string.Format("Seventh(Last) rule: {0}", _dName));
                }

                // Update the properties by _dName
                if (!string.IsNullOrEmpty(_dName) && device.DeviceName.Equals(_dName, StringComparison.OrdinalIgnoreCase))
                {
                    _dDescription = device.DeviceString;
                    _dID = device.DeviceID;
                    _dRegistryKey = device.DeviceKey;

                    // Same state rebuild as in UpdateDisplayInfo.
                    if ((device.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0)
                        _dState = DisplayState.AttachedToDesktop;
                    else
                        _dState = 0;
                    if ((device.StateFlags & WinAPIs.DisplayDeviceStateFlags.Remote) != 0)
                        _dState |= DisplayState.Remote;
                    if ((device.StateFlags & WinAPIs.DisplayDeviceStateFlags.PrimaryDevice) != 0)
                        _dState |= DisplayState.PrimaryDevice;

                    // If WinForms lists the adapter as a screen while its flags say it is not
                    // attached, the screen listing wins and AttachedToDesktop is added; the first
                    // screen with the name supplies bounds and working area, and then the search
                    // stops.
                    foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                    {
                        if ((_dState & DisplayState.AttachedToDesktop) == 0 && _dName.Equals(s.DeviceName, StringComparison.OrdinalIgnoreCase))
                        {
                            _dState |= DisplayState.AttachedToDesktop;
                            log.Error(string.Format(""));
                        }
                        if (_dName.Equals(s.DeviceName, StringComparison.OrdinalIgnoreCase))
                        {
                            _dBound = s.Bounds;
                            _dWorkingArea = s.WorkingArea;
                            break;
                        }
                    }

                    // Detached from desktop
                    if ((_dState & DisplayState.AttachedToDesktop) == 0 &&
                        _dBound.IsEmpty && _dWorkingArea.IsEmpty)
                    {
                        // For an adapter that is detached and has no Screen entry, mode 0, the
                        // first entry in the adapter's mode list, supplies position and size; the
                        // same rectangle also serves as the working area. If the call fails, the
                        // loop ends with both rectangles empty.
                        WinAPIs.DEVMODE dm = _devMode;
                        dm.dmSize = (short)Marshal.SizeOf(dm);
                        if (!WinAPIs.EnumDisplaySettingsEx(_dName, 0, ref dm, 0))
                            break;
                        _dBound.X = dm.dmPositionX;
                        _dBound.Y = dm.dmPositionY;
                        _dBound.Width = dm.dmPelsWidth;
                        _dBound.Height = dm.dmPelsHeight;
                        _dWorkingArea = _dBound; //- We canot known the working area
                    }
                    // Only the first queued adapter with the chosen name is used.
                    break;
                }
            }

            //- Check the orientation and resolution
            if (!string.IsNullOrEmpty(_dName))
            {
                // Orientation and resolution come from the current mode, and only when a name was
                // chosen and the call succeeds; otherwise they stay at LandscapeFlipped and 0x0.
                // _devMode keeps this mode for the Enable setter.
                _devMode.dmSize = (short)Marshal.SizeOf(_devMode);
                if (WinAPIs.EnumDisplaySettingsEx(_dName, WinAPIs.ENUM_CURRENT_SETTINGS, ref _devMode, 0))
                {
                    if ((_devMode.dmFields & WinAPIs.DMFlags.DM_DISPLAYORIENTATION) == WinAPIs.DMFlags.DM_DISPLAYORIENTATION
                        && Enum.IsDefined(typeof(DisplayOrientation), _devMode.dmDisplayOrientation))
                        _dOrientation = (DisplayOrientation)_devMode.dmDisplayOrientation;
                    if ((_devMode.dmFields & WinAPIs.DMFlags.DM_PELSWIDTH) == WinAPIs.DMFlags.DM_PELSWIDTH
                        && (_devMode.dmFields & WinAPIs.DMFlags.DM_PELSHEIGHT) == WinAPIs.DMFlags.DM_PELSHEIGHT)
                    {
                        _resolution.Width = _devMode.dmPelsWidth;
                        _resolution.Height = _devMode.dmPelsHeight;
                    }
                }
            }
        }

        public GemViewDisplay(DisplayOrientation orientation)
            : this()
        {
            // Detection runs first through this(), then the given orientation replaces whatever
            // the driver reported.
            _dOrientation = orientation;
        }

        public bool StartDisplayChangingEvent()
        {
            bool isStarted = false;
            // A second call returns true without creating a second watcher.
            if (null != _ThreadTargetDisplayChanged)
            {
                isStarted = true;
            }
            else
            {
                _ThreadTargetDisplayChanged = new Thread(() =>
                {
                    // Each round of the outer loop obtains the named event afresh; if both
                    // creating and opening fail, the thread sleeps and retries, and it keeps doing
                    // so until it is stopped.
                    while (_bThreadTargetDisplayChangedRunning)
                    {
                        EventWaitHandle eventDisplayChanged = null;
                        try
                        {
                            // The access rule grants the built-in Users group Modify, to set and
                            // reset the event, and Synchronize, to wait on it, so processes
                            // running as ordinary users can signal it.
                            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(                               new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),                                  EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,                                   AccessControlType.Allow);                            
                            var securitySettings = new EventWaitHandleSecurity();                            
                            securitySettings.AddAccessRule(rule);                            
                            try
                            {
                                bool createdNew = false;
                                // Manual reset, starting unsignalled; if an event with this name
                                // already exists, the constructor returns that event, createdNew
                                // is false and the security argument is not applied.
                                eventDisplayChanged = new EventWaitHandle(false, EventResetMode.ManualReset, DISPLAYCHANGED_EVENT_NAME, out createdNew, securitySettings);                            
                                log.Info(string.Format("New EventWaitHandle created with out createdNew: {0}. ", createdNew.ToString()));
                            }
                            catch (Exception e)
                            {
                                // If creation throws, opening by name is tried next; if that also
                                // throws, the handle stays null and the branch below sleeps before
                                // the outer loop retries.
                                log.Debug(string.Format("Failed to create EventWaitHandle. Msg: {0}.", e.Message));
                                try
                                {
                                    eventDisplayChanged = EventWaitHandle.OpenExisting(GemViewDisplay.DISPLAYCHANGED_EVENT_NAME);                            
                                    log.Info("EventWaitHandle opened.");
                                }
                                catch (Exception eOpen)
                                {
                                    log.Error(string.Format("Faild to open existing EventWaitHandle. Msg: {0}.", eOpen.Message));
                                    eventDisplayChanged = null;
                                }
                            }
                            if (null == eventDisplayChanged)
                            {
                                Thread.Sleep(DISPLAYCHANGED_EVENT_IDLE_MS);
                                log.Error("Get EventWaitHandle NULL previously.");
                            }
                            else
                            {
                                // The inner loop polls in 100 ms slices, so clearing the running
                                // flag ends it within one timeout; it also ends when an exception
                                // propagates out of it.
                                while (_bThreadTargetDisplayChangedRunning)
                                {
                                    if (eventDisplayChanged.WaitOne(DISPLAYCHANGED_EVENT_IDLE_MS))
                                    {
                                        // The event is manual-reset, so it stays signalled until
                                        // reset here, before the update and the handlers run; a
                                        // signal set while they run is handled on the next wait.
                                        eventDisplayChanged.Reset();
                                        // The display name is read from Settings when the signal
                                        // arrives rather than carried by the event, and handlers
                                        // receive a second read of the same setting.
                                        string selectedDisplay = Settings.GemViewDisplayName;
                                        log.Debug(string.Format("The target display changed to '{0}.", selectedDisplay));
                                        UpdateDisplayInfo(selectedDisplay);
                                        if (null != GemViewDisplayChangedEvent)
                                            GemViewDisplayChangedEvent(this, Settings.GemViewDisplayName);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception from UpdateDisplayInfo or from any subscribed handler
                            // also lands here; the handle is disposed and the outer loop obtains
                            // the event again after the pause.
                            log.Debug(string.Format("Failed to Open WaitHandle. Msg: {0}", e.Message));
                        }
                        finally
                        {
                            // This releases only this process's handle; the named event itself
                            // lives on while any process still holds a handle to it.
                            eventDisplayChanged?.Dispose();
                        }
                        Thread.Sleep(DISPLAYCHANGED_EVENT_IDLE_MS);
                    }
                });
                // The flag must be set before Start, or the new thread could test it while it is
                // still false and exit at once.
                _bThreadTargetDisplayChangedRunning = true;
                // A background thread, so a caller that never stops it does not keep the process
                // alive.
                _ThreadTargetDisplayChanged.IsBackground = true;
                _ThreadTargetDisplayChanged.Start();
                isStarted = true;
            }
            return isStarted;
        }

        public void StopDisplayChangingEvent()
        {
            if (null != _ThreadTargetDisplayChanged)
            {
                // Clearing the flag lets both loops exit within one wait timeout; Join allows 200
                // ms, about two timeouts, before Abort is called on the thread.
                _bThreadTargetDisplayChangedRunning = false;
                if (_ThreadTargetDisplayChanged.Join(200) == false)
                {
                    _ThreadTargetDisplayChanged.Abort();
                }
            }
            // Resetting both fields lets StartDisplayChangingEvent create a new worker later; with
            // no worker running, this call only resets the fields.
            _ThreadTargetDisplayChanged = null;
            _bThreadTargetDisplayChangedRunning = false;
        }
        #endregion Event

        #region Static data and method

        private static WinAPIs.DEVMODE _primaryDevMode;

        /// <summary>
        /// Static constructor. 
        /// </summary>
        static GemViewDisplay()
        {
            // The primary display's current mode is read once, when the type is initialised, so
            // PrimaryDisplayWidth and PrimaryDisplayHeight keep returning this snapshot after
            // later mode changes. If the call fails, only width and height are filled, from the
            // SM_CXSCREEN and SM_CYSCREEN system metrics.
            _primaryDevMode = new WinAPIs.DEVMODE();
            _primaryDevMode.dmSize = (short)Marshal.SizeOf(_primaryDevMode);
            if (!WinAPIs.EnumDisplaySettingsEx(System.Windows.Forms.Screen.PrimaryScreen.DeviceName, WinAPIs.ENUM_CURRENT_SETTINGS, ref _primaryDevMode, 0))
            {
                _primaryDevMode.dmPelsWidth = WinAPIs.GetSystemMetrics(WinAPIs.SystemMetric.SM_CXSCREEN);
                _primaryDevMode.dmPelsHeight = WinAPIs.GetSystemMetrics(WinAPIs.SystemMetric.SM_CYSCREEN);
            }
        }

        public void Dispose()
        {
            // Public Dispose passes true, which stops the watcher; the finalizer passes false,
            // which only marks the object disposed.
            Dispose(true);        
        }

        bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            // _disposed turns every call after the first into a no-op.
            if (_disposed == false)
            {
                if (disposing)
                {
                    StopDisplayChangingEvent();
                }
                _disposed = true;
            }
        }

        ~GemViewDisplay()
        {
            Dispose(false);
        }

        /// <summary>
        /// Get a specified display size (resolution)
        /// </summary>
        /// <param name="displayName">The display name</param>
        /// <returns>The display sizse (resolution)</returns>
        public static Size GetDisplaySize(string displayName)
        {
            WinAPIs.DEVMODE dm = new WinAPIs.DEVMODE();
            Size size = new System.Drawing.Size(0, 0);
            // The method returns 0x0 for an empty name, a failed query, a mode without both size
            // fields, or any exception; the returned value alone does not tell these cases apart.
            if (string.IsNullOrEmpty(displayName))
            {
                log.Error("The paramter 'displayName' is Null or empty.");
            }
            else
            {
                try
                {
                    dm.dmSize = (short)Marshal.SizeOf(dm);
                    if (WinAPIs.EnumDisplaySettingsEx(displayName, WinAPIs.ENUM_CURRENT_SETTINGS, ref dm, 0))
                    {
                        if ((dm.dmFields & WinAPIs.DMFlags.DM_PELSWIDTH) == WinAPIs.DMFlags.DM_PELSWIDTH
                            && (dm.dmFields & WinAPIs.DMFlags.DM_PELSHEIGHT) == WinAPIs.DMFlags.DM_PELSHEIGHT)
                        {
                            size.Width = dm.dmPelsWidth;
                            size.Height = dm.dmPelsHeight;
                        }
                        else
                        {
                            log.Debug("The device doesn't report current resolution.");
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("Faile to get display '{0} settings.", displayName));
                    }
                }
                catch (Exception)
                {
                    size.Width = 0;
                    size.Height = 0;
                }
            }
            return size;
        }

        /// <summary>
        /// Get or set the selected display name, '.\\DISPLAY*'
        /// </summary>
        public static string SelectedDisplay
        {
            get
            {
                // Reads and writes Settings.GemViewDisplayName and touches no instance field;
                // instance data follows the setting only through UpdateDisplayInfo.
                return Settings.GemViewDisplayName;
            }
            set
            {
                Settings.GemViewDisplayName = value;
            }
        }

        /// <summary>
        /// Get bounds of all displays on the current desktop at pixel level resolution.
        /// The bounds reported by Screen.AllScreens are scaled to the current display resolution.
        /// </summary>

        public static List<Rectangle> CurrentDesktopDisplayBounds
        {
            get
            {
                List<Rectangle> bounds = new List<Rectangle>() { };
                foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                {
                    // Each rectangle starts from the WinForms bounds and takes its size from
                    // GetDisplaySize; when the two sizes differ, X and Y are scaled by the ratio
                    // of pixel size to WinForms size. Example: a screen at X=1280 with WinForms
                    // width 1280 and pixel width 2560 gets X = 2560 / 1280 * 1280 = 2560. A 0x0
                    // from GetDisplaySize gives a ratio of 0, so the rectangle becomes 0,0,0,0.
                    Rectangle rect = s.Bounds;
                    rect.Size = GetDisplaySize(s.DeviceName);
                    // Scaling is skipped when the WinForms width or height is zero, so no division
                    // by zero occurs.
                    if ((rect.Width != s.Bounds.Width || rect.Height != s.Bounds.Height)
                         && s.Bounds.Width != 0 && s.Bounds.Height != 0)
                    {
                        rect.X = (int)((double)rect.Width / s.Bounds.Width * (double)rect.X);
                        rect.Y = (int)((double)rect.Height / s.Bounds.Height * (double)rect.Y);
                    }
                    bounds.Add(rect);
                }
                return bounds;
            }
        }

        /// <summary>
        /// Get primary display width 
        /// </summary>
        internal static int PrimaryDisplayWidth
        {
            get
            {
                return _primaryDevMode.dmPelsWidth;
            }
        }
        /// <summary>
        /// Get primary display height
        /// </summary>
        internal static int PrimaryDisplayHeight
        {
            get
            {
                return _primaryDevMode.dmPelsHeight;
            }
        }        

        #endregion Static data and method

        #region Properties


        public string Name
        {
            get { return _dName; }
        }

        public string Description
        {
            get { return EVRINEX_DESC; }
        }

        public string ID
        {
            get { return _dID; }
        }

        /// <summary>
        /// Returns the DeviceKey that EnumDisplayDevices reported for the chosen adapter.
        /// </summary>
        public string RegisteyKey
        {
            get { return _dRegistryKey; }
        }

        public DisplayState State
        {
            get { return _dState; }
        }

        public DisplayOrientation Orientation
        {
            // Comes from the driver's current mode, or from the constructor argument when one was
            // given.
            get { return _dOrientation; }
        }

        public Rectangle Bounds
        {
            get { return _dBound; }
        }

        public Size Resolution
        {
            get { return _resolution; }
        }

        public Rectangle WorkingArea
        {
            get { return _dWorkingArea; }
        }


        /// <summary>
        /// Get whether the display is attached to the desktop, or enable/disable the display
        /// </summary>
        public bool Enable
        {
            get
            {
                bool enabledState = false;
                bool foundDisplay = false;
                WinAPIs.DISPLAY_DEVICE dd = new WinAPIs.DISPLAY_DEVICE();
                dd.cb = Marshal.SizeOf(dd);
                // Each read queries the live adapter flags rather than the cached _dState; names
                // are compared with case-sensitive ==, and an adapter that is not found yields
                // false and an error log.
                for (uint i = 0; WinAPIs.EnumDisplayDevices(null, i, ref dd, 0); i++)
                {
                    if (dd.DeviceName == _dName)
                    {
                        foundDisplay = true;
                        enabledState = (dd.StateFlags & WinAPIs.DisplayDeviceStateFlags.AttachedToDesktop) != 0;
                        break;
                    }
                }
                if (!foundDisplay)
                {
                    log.Error(string.Format("Error: Didn't found the the diplay {0}. Return value: {1}", _dName, enabledState));
                }
                return enabledState;

            }

            set
            {
                if (!value)
                {
                    // A freshly created mode with only position, width and height flagged is
                    // stored with CDS_UPDATEREGISTRY | CDS_NORESET, which records the change
                    // without applying it; the second call, with no mode, applies the pending
                    // change, and the empty size detaches the adapter.
                    WinAPIs.DEVMODE dm = new WinAPIs.DEVMODE();
                    dm.dmSize = (short)Marshal.SizeOf(dm);
                    dm.dmFields = WinAPIs.DMFlags.DM_POSITION | WinAPIs.DMFlags.DM_PELSWIDTH | WinAPIs.DMFlags.DM_PELSHEIGHT;
                    WinAPIs.DISP_CHANGE change = WinAPIs.ChangeDisplaySettingsEx(
                            _dName,
                            ref dm,
                            IntPtr.Zero,
                            WinAPIs.ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | WinAPIs.ChangeDisplaySettingsFlags.CDS_NORESET,
                            IntPtr.Zero);
                    if (change == WinAPIs.DISP_CHANGE.Successful)
                    {
                        change = WinAPIs.ChangeDisplaySettingsEx(
                                    _dName,
                                    IntPtr.Zero,
                                    IntPtr.Zero,
                                    0,
                                    IntPtr.Zero);
                        if (change != WinAPIs.DISP_CHANGE.Successful)
                        {
                            log.Error(string.Format("Got error '{0}' when appling disable {1}", change, _dName));
                        }
                    }
                    else
                    {
                        log.Error(string.Format("Got error '{0}' when disabling  {1}", change, _dName));
                    }
                }
                else
                {
                    // Reattaching reuses the last current mode read for this display, so the
                    // display returns to its earlier size and position; if that mode has no size,
                    // mode 0 from the adapter's list is tried, and if that fails _devMode is sent
                    // unchanged.
                    WinAPIs.DEVMODE dm = _devMode;
                    if (dm.dmPelsHeight == 0 || dm.dmPelsWidth == 0)
                    {
                        log.Error(string.Format("The default width and width is zero. Going to get the first available size", _dName));
                        if (!WinAPIs.EnumDisplaySettingsEx(_dName, 0, ref dm, 0))
                        {
                            log.Error(string.Format("Couldn't defult size for {0}", _dName));
                            dm = _devMode;
                        }
                    }
                    // Same two-step store-then-apply sequence as the disable branch; failures in
                    // either step are only logged, and the cached fields are not refreshed here.
                    WinAPIs.DISP_CHANGE change = WinAPIs.ChangeDisplaySettingsEx(
                            _dName,
                            ref dm,
                            IntPtr.Zero,
                            WinAPIs.ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | WinAPIs.ChangeDisplaySettingsFlags.CDS_NORESET,
                            IntPtr.Zero);
                    if (change == WinAPIs.DISP_CHANGE.Successful)
                    {
                        change = WinAPIs.ChangeDisplaySettingsEx(
                                    _dName,
                                    IntPtr.Zero,
                                    IntPtr.Zero,
                                    0,
                                    IntPtr.Zero);
                        if (change != WinAPIs.DISP_CHANGE.Successful)
                        {
                            log.Error(string.Format("Got error '{0}' when appling enable {1}", change, _dName));
                        }
                    }
                    else
                    {
                        log.Error(string.Format("Got error '{0}' when enable  {1}", change, _dName));
                    }
                }

            }
        }

        #endregion  
    }

}
