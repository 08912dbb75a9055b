/*
 * Implements IGemViewDeviceInterface mostly by forwarding to SigToolESIDeviceGV.DeviceControl,
 * USBDevice, Settings, WTSSessionInfo and GemViewDisplay. The only state the class owns is the
 * borderless black form behind DisplayBlank, created on demand and disposed either when
 * DisplayBlank is set to false or by Dispose. Each display property asks for the device screen
 * again on every read, so results follow the current screen setup instead of a cached value.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using SigToolESIDeviceGV;
using log4net;

namespace SollaRix
{
    [ComVisible(false)]
    [GuidAttribute("0BA6DF7E-8ADF-460E-B2B0-D8AD339AFBFA")]
    public class GemViewDeviceAccess : IGemViewDeviceInterface, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Non-null exactly while the screen is blanked; DisplayBlank reads its state from this
        /// reference alone.
        /// </summary>
        private Form m_BlackWindow = null;

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the managed form is released, and only on the Dispose path; the finalizer path
        /// touches nothing, since another managed object may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_BlackWindow != null)
                {
                    try { m_BlackWindow.Dispose(); }
                    finally { m_BlackWindow = null; }
                }
            }
        }
        ~GemViewDeviceAccess()
        {
            Dispose(false);
        }

        #endregion

        #region IGemViewDeviceInterface members
        /// <summary>
        /// Checks sources in order and stops at the first that reports the device: a pen tablet
        /// over USB, then a non-empty configured display name, then, inside a remote session only,
        /// either the device-control query or a scan of screen sizes, as
        /// Settings.GVDevicePresentByDisplayChecking selects.
        /// </summary>
        public bool Present
        {
            get
            {
                bool bPresent = false;

                log.Debug("START");
                
                bPresent = USBDevice.IsAnyPenTabletDeviceExisted();

                if (!bPresent) //Not a GV device blindly
                {
                    bPresent = !String.IsNullOrEmpty(Settings.GemViewDisplayName);
                }

                if (!bPresent && WTSSessionInfo.IsWTSSession) //remote session
                {
                    if (!Settings.GVDevicePresentByDisplayChecking)
                    {
                        bPresent = SigToolESIDeviceGV.DeviceControl.IsGemViewPresented();
                    }
                    else
                    {
                        // Sizes are compared exactly in both orientations, so 800x1280 matches as
                        // well as 1280x800, and any other size moves on to the next screen.
                        Screen[] scrs = Screen.AllScreens;
                        foreach (Screen scr in scrs)
                        {
                            // With several screens the primary is never checked; with just one it
                            // is, so a lone 1024x600 primary still counts as present.
                            if (scr.Primary && scrs.Length > 1)
                            {
                                log.Debug(String.Format("There are {0} found. Skip the primary screen: {1}", scrs.Length, scr));
                                continue;
                            }
                            log.Debug(String.Format("Checking screen: {0}", scr));

                            if ((scr.Bounds.Width == 1280 && scr.Bounds.Height == 800) ||
                                (scr.Bounds.Height == 1280 && scr.Bounds.Width == 800))
                            {
                                bPresent = true;
                                log.Debug(String.Format("Found GemView 10 resolution: {0}. Set device presented", scr.Bounds));
                                break;
                            }
                            else if ((scr.Bounds.Width == 1024 && scr.Bounds.Height == 600) ||
                                (scr.Bounds.Height == 1024 && scr.Bounds.Width == 600))
                            {
                                bPresent = true;
                                log.Debug(String.Format("Found GemView 7 resolution: {0}. Set device presented", scr.Bounds));
                                break;
                            }
                            else if ((scr.Bounds.Width == 1366 && scr.Bounds.Height == 768) ||
                                (scr.Bounds.Height == 1366 && scr.Bounds.Width == 768))
                            {
                                bPresent = true;
                                log.Debug(String.Format("Found GemView 16 resolution: {0}. Set device presented", scr.Bounds));
                                break;
                            }
                            else
                            {
                                continue; //check next screen
                            }
                        }
                    }
                }
             
                log.Debug(String.Format("END--- {0}", bPresent.ToString()));
                return bPresent;
            }
        }
        public bool Remote
        {
            get { return WTSSessionInfo.IsWTSSession; }
        }

        /// <summary>
        /// Reads and writes pass straight to the device control's service-backed setting; nothing
        /// is stored here.
        /// </summary>
        public bool PenEnable
        {
            get 
            { 
                return SigToolESIDeviceGV.DeviceControl.GemViewPenEnableViaService; 
            }
            set 
            { 
                SigToolESIDeviceGV.DeviceControl.GemViewPenEnableViaService = value;
            }
        }
        public string DisplayName
        {
            get
            {
                SigToolESIDeviceGV.DisplayOrientation o = SigToolESIDeviceGV.DisplayOrientation.Landscape;
                // GetGVScreen fills the orientation by ref; Landscape is only the starting value,
                // and this property uses just the returned screen.
                Screen scGV = SigToolESIDeviceGV.DeviceControl.GetGVScreen(ref o);
                
                return scGV.DeviceName;
            }
        }
        public string DisplayDeviceID
        {
            get 
            {
                // In a remote session the empty string is returned without creating a
                // GemViewDisplay.
                if (WTSSessionInfo.IsWTSSession) 
                {
                    return string.Empty;
                }

		        GemViewDisplay eosDisplay = new GemViewDisplay();
		        return eosDisplay.ID;
            }
        }

        /// <summary>
        /// Converts the external orientation enum by numeric value, so both enums must keep
        /// matching member values.
        /// </summary>
        public DisplayOrientation DisplayOrientation
        {
            get
            {
                SigToolESIDeviceGV.DisplayOrientation o = SigToolESIDeviceGV.DisplayOrientation.Landscape;
                SigToolESIDeviceGV.DeviceControl.GetGVScreen(ref o);
                return (DisplayOrientation)o;
            }
        }
        public Rectangle DisplayBounds
        {
            get
            {
                SigToolESIDeviceGV.DisplayOrientation o = SigToolESIDeviceGV.DisplayOrientation.Landscape;
                Screen scGV = SigToolESIDeviceGV.DeviceControl.GetGVScreen(ref o);

                return scGV.Bounds;
            }
        }
        public Rectangle DisplayWorkingArea
        {
            get
            {
                SigToolESIDeviceGV.DisplayOrientation o = SigToolESIDeviceGV.DisplayOrientation.Landscape;
                Screen scGV = SigToolESIDeviceGV.DeviceControl.GetGVScreen(ref o);

                return scGV.WorkingArea;
            }
        }

        public bool DisplayBlank
        {
            get 
            {
                return m_BlackWindow != null;
            }
            set 
            {
                if (value)
                {
                    // Setting true while a form already exists does nothing, so at most one blank
                    // window exists at a time.
                    if (m_BlackWindow == null)
                    {
                        // The form is shown before it is sized and placed, then maximized, held to
                        // at least its current size and kept above other windows.
                        m_BlackWindow = new Form();
                        GemViewDisplay eosDisplay = new GemViewDisplay();
                        m_BlackWindow.FormBorderStyle = FormBorderStyle.None;
                        m_BlackWindow.BackColor = Color.Black;
                        m_BlackWindow.Show();
                        m_BlackWindow.Width = eosDisplay.Bounds.Width;
                        m_BlackWindow.Height = eosDisplay.Bounds.Height;
                        m_BlackWindow.Left = eosDisplay.Bounds.Left;
                        m_BlackWindow.Top = eosDisplay.Bounds.Top;
                        m_BlackWindow.WindowState = FormWindowState.Maximized;
                        m_BlackWindow.MinimumSize = m_BlackWindow.Size;
                        m_BlackWindow.TopMost = true;
                    }
                }
                else
                {
                    // Clearing the field in finally leaves DisplayBlank false even if Dispose
                    // throws, so the next true builds a fresh form.
                    if (m_BlackWindow != null)
                    {
                        try { m_BlackWindow.Dispose(); }
                        finally { m_BlackWindow = null; }
                    }
                }
            }
        }

        public string ProductModelInfo
        {
            get
            {
                // "N/A" is returned when USBDevice finds no model.
                string info = "N/A";
                GemViewModel model = USBDevice.GetGemViewModel();
                if (model != null)
                {
                    info = model.ModelName;
                }
                return info;
            }
        }

        #endregion
    }
}
