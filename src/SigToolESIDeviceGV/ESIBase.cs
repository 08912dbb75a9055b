/*
 * Connects a signature host to a signature pad view. It keeps the host object it is given, a
 * SigningConsole form with its GemView form and two SigPlus controls, and the pen-control switch
 * in DeviceControl, and it passes console buttons and display requests between them. Initialize
 * sets up both SigPlus controls and the background once. Display and Hide show or hide the forms
 * and switch pen control by the configured mode, and point counts from the console tell
 * NewDataCheck and ActivelySigning whether new ink arrived. Host-window redraws run on short-lived
 * threads after a delay and share one lock with device detection and Terminate, so they skip or
 * wait rather than overlap. Terminate disposes on its own thread under that lock, closing the
 * forms on their owning thread and removing temporary images.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace SigToolESIDeviceGV
{
    /// <summary>
    /// Holds one host connection and its forms. The constructor is internal, so instances are made
    /// only inside this assembly, and the attribute hides the class from COM.
    /// </summary>
    [ComVisible(false)]
    public class ESIBase
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int ACTIVELY_SIGN_CHECKING_MS = 300;
        /// <summary>
        /// Delay used by every redraw thread started here, except the 200 ms one in Initialize.
        /// </summary>
        private const int HOSTVIEW_DRAW_DELAY_MS = 100;
        /// <summary>
        /// How long the Terminate thread waits for the drawing lock, and then for the forms'
        /// thread to close the forms.
        /// </summary>
        private const int TERMINATE_WAIT_MS = 5000;

        /// <summary>
        /// Point count seen at the last NewDataCheck, which NewDataCheck and ActivelySigning
        /// compare with the console's current count. It is static, so every ESIBase instance shares
        /// one count, and Display sets it back to 0.
        /// </summary>
        private static int m_nPoints = 0;

        private bool _disposed = false;
        /// <summary>
        /// Stays null until Initialize. While it is set, later Initialize calls do nothing, and
        /// every Host* call picks its interface from this object's runtime type.
        /// </summary>
        private object mHost = null;   // signature host object - ISigHost
        private SigningConsole mConsoleForm = null;
        private SollaRix.GemViewDisplay mDisplay = null;
        private DateTime m_lastActivelySignTime = DateTime.Now;
        /// <summary>
        /// Read by ActivelySigning when the stored count is 0: a read that reports no activity
        /// clears it, so the next read with points can report activity. NewDataCheck and Display
        /// set it back to true.
        /// </summary>
        private bool m_lastActivelySign = true;
        private string mTimestamp = "";

        /// <summary>
        /// Taken by RedrawHostView without waiting, and by DetectDevice and the Terminate thread
        /// with timeouts. A redraw, a device check and that disposal therefore never run at the
        /// same time.
        /// </summary>
        private object m_DrawingLockObj = new object();

        /// <summary>
        /// Last device-check result. It stays null until a check has got the lock, and it also
        /// decides DetectDevice's lock timeout.
        /// </summary>
        private bool? m_lastDetectDevice = null;

        /// <summary>
        /// Builds the console, handing it this object, keeps it on top and routes its button events
        /// to ProcessSigningConsoleEvents. Pen control is switched off here; Initialize, Display or
        /// Dispose switch it on again, depending on the mode.
        /// </summary>
        internal ESIBase()
        {
            log.Debug($"---ESIBase ctor---");

            mDisplay = new SollaRix.GemViewDisplay();
            mConsoleForm = new SigningConsole(this);
            mConsoleForm.TopMost = true;
            mConsoleForm.ButtonClickedEvent += ProcessSigningConsoleEvents;
           

            DeviceControl.GemViewPenEnable4PenControl = false;
           
            log.Debug($"---A GENERIC ESI OBJECT CREATED---");
        }

        /// <summary>
        /// Disposes fully, closing the forms, and stops the finalizer from running a second pass
        /// without them.
        /// </summary>
        internal void Dispose()
        {
            log.Debug($"---DISPOSE GENERIC ESI OBJECT_--");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: _disposed is set at the end, so later calls do nothing. With disposing false
        /// (the finalizer), the forms and host are left alone, but temp images are still removed
        /// and pen control is handed back.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (mConsoleForm != null)
                    {
                        // Runs on the thread that owns the forms, waiting for it, as Windows' Close
                        // does when called from another thread (the Terminate thread); Mono's Close
                        // would only post the close and return while that thread still paints.
                        // The block works from its own copy of the console, since it may run after
                        // the field below has been cleared.
                        SigningConsole consoleForm = mConsoleForm;
                        // Order matters here. The tablet is set to state 0 before the GemView form
                        // goes, and the GemView form is closed, disposed and cleared from the
                        // console before the console itself is closed.
                        MethodInvoker closeForms = () =>
                        {
                            // The ?. gives null when the GemView form is already gone, so the
                            // tablet step is skipped.
                            AxSIGPLUSLib.AxSigPlus sigPlus = consoleForm._GvForm?.GetSigPlus();
                            if (sigPlus != null)
                            {
                                sigPlus.TabletState = 0;
                            }

                            //Terminate the ink collector 
                            if (consoleForm._GvForm != null)
                            {
                                consoleForm._GvForm.Close();
                                consoleForm._GvForm.Dispose();
                                consoleForm._GvForm = null;
                            }

                            consoleForm.Close();
                            consoleForm.Dispose();
                        };
                        // A console kept hidden (NoConsoleWindow) has no window, so no thread to
                        // run on; the GemView form, made on the same thread, then stands for it.
                        Control owner = consoleForm.IsHandleCreated ? consoleForm
                                                                    : (Control)consoleForm._GvForm;
                        // With no owner, or when this already is the owner's thread, the block
                        // runs directly here.
                        if (owner != null && owner.InvokeRequired)
                        {
                            // The wait is bounded: when the host has already ended its message
                            // loop (it may close its window right after Terminate), Mono neither
                            // runs the posted block nor fails it, and an endless wait would keep
                            // this foreground thread, and so the process, alive. After the wait the
                            // temp images are removed and pen control handed back all the same.
                            IAsyncResult closing = owner.BeginInvoke(closeForms);
                            if (closing.AsyncWaitHandle.WaitOne(TERMINATE_WAIT_MS))
                            {
                                // Reached only when the block finished within the wait, so
                                // EndInvoke just completes the call without blocking.
                                owner.EndInvoke(closing);
                            }
                            else
                            {
                                log.Error($"The forms' thread did not close the forms in {TERMINATE_WAIT_MS} MS. Going on.");
                            }
                        }
                        else
                        {
                            closeForms();
                        }
                        // Cleared only after the block ran or the wait ran out. Later calls
                        // through this field find null; the block keeps its own copy.
                        mConsoleForm = null;
                    }

                    mHost = null;
                }

                //Clean temporary image(s)
                var dir = new DirectoryInfo(System.IO.Path.GetTempPath());
                // Matches both the configured image pattern and esi*.bmp. A file that cannot be
                // deleted is logged and skipped, so the remaining files are still tried.
                var tempImages = dir.GetFiles(ESIDefaults.ImageFilePattern).Concat(dir.GetFiles("esi*.bmp"));
                foreach (var fileInfo in tempImages)
                {
                    log.Debug("    Removing " + fileInfo.Name);
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        log.Debug("  Exception:  " + ex.Message);
                    }
                }

                // Handed back on every disposal, explicit or from the finalizer, whatever the
                // pen-control mode.
                DeviceControl.GemViewPenEnable4PenControl = true;

                _disposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, and it skips the forms and the host.
        /// </summary>
        ~ESIBase()
        {
            log.Debug($"---FINALIZE GENERIC ESI OBJECT---");
            Dispose(false);
        }

        /// <summary>
        /// Returns the GemView form's primary SigPlus control. When the console or its GemView form
        /// is gone, it logs an error and returns null, which SigPlusInitialize treats as a failure.
        /// </summary>
        private AxSIGPLUSLib.AxSigPlus GetSigPlus()
        {
            if (mConsoleForm != null &&
                mConsoleForm._GvForm != null)
            {
                return mConsoleForm._GvForm.GetSigPlus();
            }

            log.Error(string.Format("  Couldn't access SigPlus. Console: {0}; GVForm: {1}",
                                                            mConsoleForm,
                                                            mConsoleForm?._GvForm));
            return null;
        }

        /// <summary>
        /// Same as GetSigPlus for the second (dumy) SigPlus control. Both controls are set up here
        /// and get the same background and annotation.
        /// </summary>
        private AxSIGPLUSLib.AxSigPlus GetDumySigPlus()
        {
            if (mConsoleForm != null &&
                mConsoleForm._GvForm != null)
            {
                return mConsoleForm._GvForm.GetDumySigPlus();
            }

            log.Error(string.Format("  Couldn't access SigPlus. Console: {0}; GVForm: {1}",
                                                            mConsoleForm,
                                                            mConsoleForm?._GvForm));
            return null;
        }

        /// <summary>
        /// The orientation passed by reference starts as Landscape. Whatever DeviceControl writes
        /// back into it is dropped, and only the screen is returned.
        /// </summary>
        internal Screen GetGVScreen()
        {
            DisplayOrientation screenDisplayOrientation = DisplayOrientation.Landscape;
            return DeviceControl.GetGVScreen(ref screenDisplayOrientation);
        }

        /// <summary>
        /// Hands the host's window handle to the GemView form's UpdateHost, without waiting. It
        /// returns false at once when another redraw, a device check or Terminate holds the lock.
        /// It also returns false after disposal, when the handle is 0, or on an exception, which is
        /// logged rather than thrown, so a redraw thread never ends with an error.
        /// </summary>
        private bool RedrawHostView()
        {
            bool bRet = false;

            log.Debug("START");

            if (System.Threading.Monitor.TryEnter(m_DrawingLockObj))
            {
                log.Debug("Locked");
                try
                {
                    // Checked inside the lock. Terminate disposes while holding it, so once that
                    // disposal has run, _disposed is true here and the cleared console is never
                    // touched.
                    if (_disposed)
                    {
                        log.Debug($"Ingore due to object disposed.");
                    }
                    else
                    {
                        int handle = GetHostWindowHandle();
                        if (handle != 0)
                        {
                            log.Debug($"The host window handle 0x{handle:X}.");
                            mConsoleForm._GvForm.UpdateHost(handle);
                            bRet = true;
                        }
                        else
                        {
                            log.Error("Skip due to failed to get the host window handle.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Exception MSG: " + ex.Message);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_DrawingLockObj);
                    log.Debug("Unlocked");
                }
            }
            else
            {
                log.Debug("Skip due to failed to lock");
            }

            log.Debug($"END. Drawing {(bRet ? "done" : "skipped")}");
            return bRet;
        }

        /// <summary>
        /// Sets up one SigPlus control. It returns false for a null control, or when any step
        /// throws, leaving the rest of the sequence undone.
        /// </summary>
        private bool SigPlusInitialize(AxSIGPLUSLib.AxSigPlus sigPlus)
        {
            bool bRet = false;

            if (sigPlus != null)
            {
                try
                {
                    sigPlus.SetLCDType(SigPlusOCXParameters.LCDType);
                    // Chooses the tablet type from the OCX version. It catches its own errors, so
                    // a failure there does not stop the steps below.
                    SetOCXTabletType(sigPlus);
                    sigPlus.ImageTimeStamp = true;                  //--must be set before tabletstate 
                    sigPlus.DisplayTimeStamp = true;                //--must be set before bitmap
                    // Cycles the state 0, 1, 0, leaving the tablet at 0, the same state Dispose
                    // sets before closing the forms.
                    sigPlus.TabletState = 0;
                    sigPlus.TabletState = 1;
                    sigPlus.TabletState = 0;
                    bRet = true;
                }
                catch (Exception ex)
                {
                    log.Error("  Exception: {0}" + ex.Message);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Stores the host first so later handle lookups can use it, then initializes both SigPlus
        /// controls. Failures are only logged; the result is true in every case, so Initialize
        /// always goes on to set up the forms.
        /// </summary>
        private bool Setup(object signatureHost)
        {
            AxSIGPLUSLib.AxSigPlus sigPlus = null;  // the primary one that our system previously rely on
            AxSIGPLUSLib.AxSigPlus dumySigPlus = null;

            mHost = signatureHost;

            sigPlus = GetSigPlus();
            dumySigPlus = GetDumySigPlus();

            log.Debug($"{GetType().Namespace} version: {GetType().Assembly.GetName().Version.ToString()}");
            if (!SigPlusInitialize(sigPlus))
            {
                log.Error($"  Failed to initialize SigPlus (primary)");
            }

            if (!SigPlusInitialize(dumySigPlus))
            {
                log.Error($"  Failed to initialize dumy SigPlus");
            }

            return true;
        }

        /// <summary>
        /// Tries the host interfaces in a fixed order (81, 82, 83, then the base ISigHost) and
        /// reads the window handle of the first match. A null host, an unrecognised type or a host
        /// that throws all give 0, which RedrawHostView treats as nothing to draw. Unlike the other
        /// Host* members, this one does not rethrow errors.
        /// </summary>
        private int GetHostWindowHandle()
        {
            int windowHandle = 0;

            if (mHost != null)
            {
                try
                {
                    if (mHost is EEESigInterfaces81.IESigHost)
                    {
                        windowHandle = ((EEESigInterfaces81.IESigHost)mHost).BaseESignatureWindowHandle;
                    }
                    else if (mHost is EEESigInterfaces82.IESigHost)
                    {
                        windowHandle = ((EEESigInterfaces82.IESigHost)mHost).BaseESignatureWindowHandle;
                    }
                    else if (mHost is EEESigInterfaces83.IESigHost)
                    {
                        windowHandle = ((EEESigInterfaces83.IESigHost)mHost).BaseESignatureWindowHandle;
                    }
                    else if (mHost is EESigInterfaces.ISigHost)
                    {
                        windowHandle = ((EESigInterfaces.ISigHost)mHost).BaseESignatureWindowHandle;
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                    windowHandle = 0;
                }
            }

            return windowHandle;
        }

        /// <summary>
        /// Reads NextEnabled from the first host interface that matches, or gives false when none
        /// matches or no host is set. Host exceptions are logged and rethrown to the caller.
        /// </summary>
        internal bool GetHostNextEnabled()
        {
            bool nextEnabled = false;

            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    nextEnabled = ((EEESigInterfaces81.IESigHost)mHost).NextEnabled;
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    nextEnabled = ((EEESigInterfaces82.IESigHost)mHost).NextEnabled;
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    nextEnabled = ((EEESigInterfaces83.IESigHost)mHost).NextEnabled;
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    nextEnabled = ((EESigInterfaces.ISigHost)mHost).NextEnabled;
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }

            return nextEnabled;
        }

        /// <summary>
        /// Same dispatch as GetHostNextEnabled, reading PreviousEnabled instead.
        /// </summary>
        internal bool GetHostPrevEnabled()
        {
            bool prevEnabled = false;

            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    prevEnabled = ((EEESigInterfaces81.IESigHost)mHost).PreviousEnabled;
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    prevEnabled = ((EEESigInterfaces82.IESigHost)mHost).PreviousEnabled;
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    prevEnabled = ((EEESigInterfaces83.IESigHost)mHost).PreviousEnabled;
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    prevEnabled = ((EESigInterfaces.ISigHost)mHost).PreviousEnabled;
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }

            return prevEnabled;
        }

        /// <summary>
        /// Tells the host the display is closing, always passing false; nothing happens when no
        /// host interface matches. Exceptions reach the caller after logging.
        /// </summary>
        internal void HostClosingDisplay()
        {
            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    ((EEESigInterfaces81.IESigHost)mHost).ClosingDisplay(false);
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    ((EEESigInterfaces82.IESigHost)mHost).ClosingDisplay(false);
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    ((EEESigInterfaces83.IESigHost)mHost).ClosingDisplay(false);
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    ((EESigInterfaces.ISigHost)mHost).ClosingDisplay(false);
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Tells the host that new signature data is ready; the console's Accept button leads here.
        /// </summary>
        internal void HostNewDataNotification()
        {
            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    ((EEESigInterfaces81.IESigHost)mHost).NewDataNotification();
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    ((EEESigInterfaces82.IESigHost)mHost).NewDataNotification();
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    ((EEESigInterfaces83.IESigHost)mHost).NewDataNotification();
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    ((EESigInterfaces.ISigHost)mHost).NewDataNotification();
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Asks the host to move to the previous signature; reached from the Previous button.
        /// </summary>
        internal void HostPreviousSignature()
        {
            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    ((EEESigInterfaces81.IESigHost)mHost).PreviousSignature();
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    ((EEESigInterfaces82.IESigHost)mHost).PreviousSignature();
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    ((EEESigInterfaces83.IESigHost)mHost).PreviousSignature();
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    ((EESigInterfaces.ISigHost)mHost).PreviousSignature();
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Asks the host to move to the next signature; reached from the Next button.
        /// </summary>
        internal void HostNextSignature()
        {
            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    ((EEESigInterfaces81.IESigHost)mHost).NextSignature();
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    ((EEESigInterfaces82.IESigHost)mHost).NextSignature();
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    ((EEESigInterfaces83.IESigHost)mHost).NextSignature();
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    ((EESigInterfaces.ISigHost)mHost).NextSignature();
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Asks the host to clear the current signature; reached from the Clear button.
        /// </summary>
        internal void HostClearCurrentSignature()
        {
            try
            {
                if (mHost is EEESigInterfaces81.IESigHost)
                {
                    ((EEESigInterfaces81.IESigHost)mHost).ClearCurrent();
                }
                else if (mHost is EEESigInterfaces82.IESigHost)
                {
                    ((EEESigInterfaces82.IESigHost)mHost).ClearCurrent();
                }
                else if (mHost is EEESigInterfaces83.IESigHost)
                {
                    ((EEESigInterfaces83.IESigHost)mHost).ClearCurrent();
                }
                else if (mHost is EESigInterfaces.ISigHost)
                {
                    ((EESigInterfaces.ISigHost)mHost).ClearCurrent();
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Starts a new thread per call that sleeps msDelay ms (not at all when 0 or less) and then
        /// tries one redraw. Threads are foreground by default, so the process stays up until each
        /// has finished. Overlapping threads do not queue: any that finds the lock taken skips its
        /// redraw.
        /// </summary>
        internal void StartRedrawHostViewThread(int msDelay)
        {
            log.Debug($"msDelay: {msDelay}");

            Thread drawThread = new Thread(() =>
            {
                if (msDelay > 0)
                {
                    Thread.Sleep(msDelay);
                }
                RedrawHostView();
            });

            drawThread.Start();
            log.Debug($"Started thread ID: {drawThread.ManagedThreadId}");
        }

        /// <summary>
        /// Maps a console button to its host call, then schedules a redraw 100 ms later. Buttons
        /// not listed only schedule the redraw. If the host call throws, the exception leaves here
        /// and no redraw is scheduled.
        /// </summary>
        private void ProcessSigningConsoleEvents(object sender, ButtonID buttonID)
        {
            if (ButtonID.Quit == buttonID)
            {
                HostClosingDisplay();
            }
            else if (ButtonID.Accept == buttonID)
            {
                HostNewDataNotification();
            }
            else if (ButtonID.Previous == buttonID)
            {
                HostPreviousSignature();
            }
            else if (ButtonID.Next == buttonID)
            {
                HostNextSignature();
            }
            else if (ButtonID.Clear == buttonID)
            {
                HostClearCurrentSignature();
            }

            StartRedrawHostViewThread(HOSTVIEW_DRAW_DELAY_MS);
        }

        /// <summary>
        /// Forwards a command to the host, but only when the host is the base
        /// EESigInterfaces.ISigHost; any other host type, or no host, gives null. Arguments and the
        /// response are logged as Type/Value; for example, an attachment of 5 shows as
        /// System.Int32/5 and a null as NULL/NULL.
        /// </summary>
        internal object CallHostDoCommand(string functionName, object attachment1 = null, object attachment2 = null, object attachment3 = null)
        {
            Func<object, string> valueStr =  (x) => string.Format("{0}/{1}", (x != null)? x.GetType().ToString() : "NULL", (x != null)? x.ToString() : "NULL");
            log.Debug($"functionName: {functionName}, parameters (Type/Value): {valueStr(attachment1)}, {valueStr(attachment2)}, {valueStr(attachment3)}");

            try
            {
                if (mHost is EESigInterfaces.ISigHost)
                {
                    object response = ((EESigInterfaces.ISigHost)mHost).DoCommand(functionName,
                                                                               attachment1,
                                                                               attachment2,
                                                                               attachment3);
                    log.Debug($"Host Response (Type/Vale): {valueStr(response)}");
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
                throw;
            }

            return null;
        }

        /// <summary>
        /// Draws the default background. Coordinates are laid out in a 300 x 100 space and scaled
        /// per axis to the requested size, and the pen width is scaled by the smaller factor. For
        /// 600 x 200, both factors are 2 and the width is 10. The two crossing round-capped lines
        /// run (16,112)-(60,160) and (56,112)-(12,160), and a flat line of width 5 runs from
        /// (80,160) to (588,160).
        /// </summary>
        private Bitmap DrawDefaultBackgroundBitmap(int width, int height)
        {
            Point[] offsetPoints, scaledPoints;
            offsetPoints = new Point[] {
                                    new Point(8, 56),
                                    new Point(30, 80),      // 22
                                    new Point(28, 56),
                                    new Point(6, 80),       // 22
                                    new Point(40, 80),
                                    new Point(294, 80)      // 254
            };

            double multivalueX, multivalueY, scaleMulti;
            multivalueX = width / 300.0;
            multivalueY = height / 100.0;
            scaleMulti = Math.Min(multivalueY, multivalueX);
            // Each axis is scaled separately, so a size that is not 3:1 stretches the shape; the
            // casts to int truncate.
            scaledPoints = offsetPoints.Select(pt => new Point { X = (int)(pt.X * multivalueX), Y = (int)(pt.Y * multivalueY) })
                                        .ToArray();

            float lineWidth = (float)(5 * scaleMulti);
            // Colors come from settings through the GemView form. Color.Empty falls back to a
            // white background and red lines.
            var backgroundColor = mConsoleForm._GvForm.GetColor(SollaRix.Settings.ESIBackgroundColor);
            var waterMarkColor = mConsoleForm._GvForm.GetColor(SollaRix.Settings.ESIWaterMarkColor);

            if (backgroundColor == Color.Empty)
            {
                backgroundColor = Color.White;
            }

            if (waterMarkColor == Color.Empty)
            {
                waterMarkColor = Color.Red;
            }

            // The caller owns the returned bitmap and must dispose it, as SetBackgroundImage does
            // with using.
            Bitmap bmp = new Bitmap(width, height);

            using (Pen p = new Pen(waterMarkColor, lineWidth))
            {
                p.StartCap = LineCap.Round;
                p.EndCap = LineCap.Round;

                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(backgroundColor);
                    g.DrawLine(p, scaledPoints[0], scaledPoints[1]);
                    g.DrawLine(p, scaledPoints[2], scaledPoints[3]);

                    // The third stroke uses flat caps at half the width.
                    p.StartCap = LineCap.Flat;
                    p.EndCap = LineCap.Flat;
                    p.Width = lineWidth / 2.0f;
                    // Ends at width minus the X of point 3, so the horizontal line keeps the same
                    // right margin as the left edge of the crossing. Only the Y of point 5 is
                    // used.
                    g.DrawLine(p, scaledPoints[4], new Point(width - scaledPoints[3].X, scaledPoints[5].Y));
                }
            }

            return bmp;
        }

        /// <summary>
        /// Gives both SigPlus controls the same background, in one of three ways. An existing image
        /// file from settings is used as is. Otherwise, unless the setting is NONE (in any case),
        /// the drawn default bitmap is used. For NONE, a plain background color is set. A named
        /// file that does not exist is not NONE, so it also gets the drawn default.
        /// </summary>
        private void SetBackgroundImage()
        {
            var gvSigPlus = mConsoleForm._GvForm.GetSigPlus();
            var dumySigPlus = mConsoleForm._GvForm.GetDumySigPlus();
            var bkImage = SollaRix.Settings.ESIBackgrounImageFile;

            // If it has File and exist, set the file as background image
            if (!String.IsNullOrEmpty(bkImage) && File.Exists(bkImage))
            {
                gvSigPlus.SetEnableColor(1);
                gvSigPlus.SetBackground(bkImage, 1);
                dumySigPlus.SetEnableColor(1);
                dumySigPlus.SetBackground(bkImage, 1);
            }
            else if (String.IsNullOrEmpty(bkImage) ||
                        !(String.Equals(bkImage, "NONE", StringComparison.OrdinalIgnoreCase)))
            {
                // draw and set the "default" image - heart monitor
                IntPtr handle = IntPtr.Zero;
                // The bitmap is handed over as a GDI handle narrowed to Int32 for the OCX call. The
                // handle is a copy, so the drawn bitmap is released once it is made.
                using (Bitmap defaultBackground = this.DrawDefaultBackgroundBitmap(SollaRix.Settings.ESISignViewSize.Width,
                                                            SollaRix.Settings.ESISignViewSize.Height))
                {
                    handle = defaultBackground.GetHbitmap();
                }

                gvSigPlus.SetEnableColor(1);
                gvSigPlus.SetBackgroundHandle(handle.ToInt32(), 1);
                dumySigPlus.SetEnableColor(1);
                dumySigPlus.SetBackgroundHandle(handle.ToInt32(), 1);
            }
            else
            {
                // The NONE case: a plain color from settings, white when the setting gives
                // Color.Empty.
                Color backgroundColor = mConsoleForm._GvForm.GetColor(SollaRix.Settings.ESIBackgroundColor);
                if (backgroundColor == Color.Empty)
                {
                    backgroundColor = Color.White;
                }
                gvSigPlus.SetEnableColor(1);
                gvSigPlus.BackColor = backgroundColor;
                dumySigPlus.SetEnableColor(1);
                dumySigPlus.BackColor = backgroundColor;
            }
        }

        /// <summary>
        /// Sets up only on the first call, while no host is stored; later calls log and change
        /// nothing, ignoring the host passed in. The first call initializes the controls, maximizes
        /// the GemView form and sets its background. It then redraws at once and again 200 ms
        /// later, shows the console and may turn pen control on.
        /// </summary>
        internal bool Initialize(object signatureHost)
        {
            // called in STA main thread for COM

            bool bRet = false;

            log.Debug("START");

            // it's the first time that the host calls us.
            if (mHost == null)
            {
                bRet = Setup(signatureHost);
                if (bRet)
                {
                    mConsoleForm._GvForm.WindowState = FormWindowState.Maximized;
                    //Set the gemview in the idle status is default
                    mConsoleForm._GvForm.IdleAppearance = GemViewDisplayIdleAppearance.Regular;
                    // Assigns the property its current value, so its setter runs once with the
                    // present state.
                    mConsoleForm._GvForm.InkEnabled = mConsoleForm._GvForm.InkEnabled;

                    SetBackgroundImage();

                    // A direct redraw on this thread, followed by a delayed one; either is skipped
                    // if the lock is busy.
                    RedrawHostView();
                    this.StartRedrawHostViewThread(200);
                    mConsoleForm.Show();
                    // Only the WhenGVWindowPresented mode turns pen control on here.
                    if (ESIConfigures.PenControlCase == PenEnableMode.WhenGVWindowPresented)
                    {
                        DeviceControl.GemViewPenEnable4PenControl = true;
                    }
                }
            }
            else
            {
                log.Debug($"  The faunction has been called before. Do nothing.");
                bRet = true;
            }

            log.Debug($"END Result: {bRet}");

            return true;
        }

        /// <summary>
        /// Checks for the pen device under the drawing lock. In a WTS session it asks DeviceControl
        /// whether the GemView is present; otherwise it looks for any USB pen tablet. The first
        /// call waits up to 5000 ms for the lock. Later calls do not wait and, if the lock is busy,
        /// return the previous result. If the first call cannot lock, the result is false and
        /// nothing is cached.
        /// </summary>
        internal bool DetectDevice()
        {
            bool isLocked = false;
            bool isDetected = false;
            int lockTimeout = (m_lastDetectDevice.HasValue) ? 0 : 5000;

            log.Debug($"START");
            System.Threading.Monitor.TryEnter(m_DrawingLockObj, lockTimeout, ref isLocked);
            if (isLocked)
            {
                log.Debug($"Locked");
                try
                {
                    if (SollaRix.WTSSessionInfo.IsWTSSession)
                    {
                        isDetected = DeviceControl.IsGemViewPresented();
                    }
                    else
                    {
                        isDetected = SollaRix.USBDevice.IsAnyPenTabletDeviceExisted();
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves isDetected false, and that false is cached below like a
                    // real result.
                    log.Debug($"Excetion: {ex.Message}");
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_DrawingLockObj);
                    log.Debug($"Unlocked");
                }

                m_lastDetectDevice = isDetected;
            }
            else if (m_lastDetectDevice.HasValue)
            {
                log.Debug($"Couldn't check devices due to failed to lock. Report previous value");
                isDetected = m_lastDetectDevice.Value;
            }
            else
            {
                log.Error($"Couldn't check devices due to failed to lock in {lockTimeout} ms. Going to report 'False'");
                isDetected = false;
            }
            log.Debug($"END. Result: {isDetected}");

            return isDetected;
        }

        /// <summary>
        /// Saves the signature image to the temp folder as an uncompressed BMP or a JPG100 file,
        /// depending on the setting. The name is formatted from ESIDefaults.ImageFilePath with the
        /// temp path, the current time and the extension. Returns the path, or an empty string when
        /// saving fails; a redraw is scheduled in both cases.
        /// </summary>
        internal string GetImage(int imageXSize, int imageYSize)
        {
            bool bSaved = false;
            log.Debug($"START imageXSize: {imageXSize}; imageYSize: {imageYSize}");

            string imagePath;
            if (SollaRix.Settings.ESISignatureImage_BMP)
            {
                imagePath = string.Format(ESIDefaults.ImageFilePath,
                                    Path.GetTempPath(),
                                    System.DateTime.Now.ToString(ESIDefaults.DateTimeformat),
                                    "bmp");

                bSaved = mConsoleForm.SaveImage(imagePath, imageXSize, imageYSize, SigPlusImageFileFormat.BMPUncompressed);
            }
            else
            {
                imagePath = string.Format(ESIDefaults.ImageFilePath,
                                    Path.GetTempPath(),
                                    System.DateTime.Now.ToString(ESIDefaults.DateTimeformat),
                                    "jpg");

                bSaved = mConsoleForm.SaveImage(imagePath, imageXSize, imageYSize, SigPlusImageFileFormat.JPG100);
            }

            if (!bSaved)
            {
                imagePath = "";
            }

            StartRedrawHostViewThread(HOSTVIEW_DRAW_DELAY_MS);
            log.Debug($"END ImagePath: {imagePath}");
            return imagePath;
        }

        /// <summary>
        /// Reports whether ink is being added since the last NewDataCheck. With a stored count
        /// above 0, it is true when the pad now has more points. With the stored count at 0, the
        /// first read with points gives false and clears m_lastActivelySign, and the next read with
        /// points gives true. For example, after Display with 50 points on the pad, the reads give
        /// false, then true.
        /// </summary>
        internal bool ActivelySigning
        {
            get
            {
                int curPoints = mConsoleForm.GetPointNum();
                bool bRet = (m_nPoints == 0) ? false : (curPoints > m_nPoints);

                if (!bRet && (curPoints > m_nPoints) && !m_lastActivelySign)
                {
                    bRet = true;
                }

                m_lastActivelySign = bRet;
                m_lastActivelySignTime = DateTime.Now;

                log.Debug($"START/END (Get: {bRet}) prev: {m_nPoints}; curr: {curPoints}");

                return bRet;
            }
        }

        /// <summary>
        /// True when the pad has more points than at the last check. The stored count follows
        /// increases and also drops, such as a cleared pad, so the next comparison starts from
        /// there. Last 120 and now 150 gives true and stores 150; last 120 and now 0 gives false
        /// and stores 0; equal counts change nothing.
        /// </summary>
        internal bool NewDataCheck()
        {
            bool bRet = false;

            int nCurrPoints = mConsoleForm.GetPointNum();
            bRet = nCurrPoints > m_nPoints;

            log.Debug($"START/END Last: {m_nPoints}; Current: {nCurrPoints}; Result: {bRet}");

            if (bRet || (m_nPoints > nCurrPoints))
            {
                m_nPoints = nCurrPoints;
            }

            // let new signatur data checking called, it'll start the new actively signing checking too.
            m_lastActivelySign = true;
            return bRet;
        }

        /// <summary>
        /// Passes straight through to the GemView form; exceptions are not caught here.
        /// </summary>
        internal bool SaveSigData(string sigPath, string documentHash)
        {
            log.Debug($"START/END sigPath: {sigPath}; documentHash: {documentHash}");
            return mConsoleForm._GvForm.SaveSigData(sigPath, documentHash);
        }

        /// <summary>
        /// Accepts only values defined in SigDataTypeEnum; anything else is logged and returns an
        /// empty string, as do errors from the GemView form. Raw image reads schedule a redraw. Raw
        /// data or image results are logged cut to their first 64 characters plus "...", so a
        /// 100-character result logs only 64 of them.
        /// </summary>
        internal string GetSigData(int dataType, int imageXSize, int imageYSize)
        {
            string data = "";

            if (Enum.IsDefined(typeof(SigDataTypeEnum), dataType))
            {
                SigDataTypeEnum sigDataType = (SigDataTypeEnum)dataType;
                log.Debug($"START dataType: {sigDataType}; imageXSize: {imageXSize}; imageYSize: {imageYSize}");

                try
                {
                    data = mConsoleForm._GvForm.GetSigData(sigDataType, imageXSize, imageYSize);
                }
                catch (System.Exception ex)
                {
                    log.Error("  Exception: " + ex.Message);
                }

                if (sigDataType == SigDataTypeEnum.RawSigImage)
                {
                    StartRedrawHostViewThread(HOSTVIEW_DRAW_DELAY_MS);
                }

                if ((sigDataType == SigDataTypeEnum.RawSigData) ||
                        (sigDataType == SigDataTypeEnum.RawSigImage))
                {
                    string printData = data;
                    if (!string.IsNullOrEmpty(data) && printData.Length > 64)
                    {
                        printData = string.Format("{0}...", printData.Substring(0, 64));
                    }
                    log.Debug($"END return: {printData}");
                }
                else
                {
                    log.Debug($"END return: {data}");
                }
            }
            else
            {
                log.Error($"START/END Incorrect dataType: {dataType}; imageXSize: {imageXSize}; imageYSize: {imageYSize}");
            }

            return data;
        }

        /// <summary>
        /// Unboxes dataType straight to SigDataTypeEnum. A null, or a boxed value that cannot be
        /// unboxed to the enum, throws here, and like any failure of the GemView call it ends as
        /// false.
        /// </summary>
        internal bool SetSigData(object dataType, string data, string documentHash)
        {
            bool bRet = false;
            log.Debug($"START dataType: {dataType}; data: {data}; documentHash: {documentHash}");
            SigDataTypeEnum sigDataType;

            try
            {
                sigDataType = (SigDataTypeEnum)dataType;
                bRet = mConsoleForm._GvForm.SetSigData(sigDataType, data, documentHash);
            }
            catch (Exception ex)
            {
                log.Error($"  Exception: {ex.Message}");
            }

            log.Debug($"END Result: {bRet}");

            return bRet;
        }

        /// <summary>
        /// Returns at once. Disposal runs on its own thread after waiting up to 5000 ms for the
        /// drawing lock, so it does not cut into a redraw or device check; if the lock is not
        /// obtained in time, nothing is disposed. The forms are closed on their own thread, which
        /// it waits for as long again at most.
        /// </summary>
        internal void Terminate()
        {
            Thread terminateThread;

            bool bReqired = false;
            int msWait = TERMINATE_WAIT_MS;

            terminateThread = new Thread(() =>
            {
                log.Debug($"START");
                // The thread captures bReqired and msWait. TryEnter sets bReqired only when it
                // takes the lock, and only then is the lock released in finally.
                System.Threading.Monitor.TryEnter(m_DrawingLockObj, msWait, ref bReqired);
                if (bReqired)
                {
                    log.Debug($"Locked");
                    try
                    {
                        // Disposal happens under the lock, so a redraw that starts afterwards sees
                        // _disposed and skips.
                        Dispose(true);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Exception MSG: " + ex.Message);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(m_DrawingLockObj);
                        log.Debug($"Unlocked");
                    }
                }
                else
                {
                    log.Error($"Couldn't lock in {msWait} MS. Quit it.");
                }
                log.Debug($"END");
            });

            terminateThread.Start();
        }

        /// <summary>
        /// Resets the console's pad display; errors are logged, not passed on.
        /// </summary>
        internal void ClearPadDisplay()
        {
            log.Debug("START");
            try
            {
                mConsoleForm.Reset();
            }
            catch (System.Exception ex)
            {
                log.Error($"Exception Msg: {ex.Message}");
            }
            log.Debug("END");
        }

        /// <summary>
        /// Always true, whatever the device state.
        /// </summary>
        internal bool AcceptsDisplayContent()
        {
            // Return true if the GemView supports displaying non-default content
            log.Debug("START");
            log.Debug("END");
            return true;
        }

        /// <summary>
        /// Reads Text and ImageLocation from whichever of the four content types val is. The checks
        /// are not chained, so a later match would overwrite an earlier one. For null or any other
        /// type, DisplayText is set to null.
        /// </summary>
        internal void SetDisplayContent(object val)
        {
            string text = null, imageLocation = null;
            log.Debug("START");

            if (val is EEESigInterfaces81.ESignatureDisplayContent)
            {
                EEESigInterfaces81.ESignatureDisplayContent content = (EEESigInterfaces81.ESignatureDisplayContent)val;
                text = content.Text;
                imageLocation = content.ImageLocation;
            }

            if (val is EEESigInterfaces82.ESignatureDisplayContent)
            {
                EEESigInterfaces82.ESignatureDisplayContent content = (EEESigInterfaces82.ESignatureDisplayContent)val;
                text = content.Text;
                imageLocation = content.ImageLocation;
            }

            if (val is EEESigInterfaces83.ESignatureDisplayContent)
            {
                EEESigInterfaces83.ESignatureDisplayContent content = (EEESigInterfaces83.ESignatureDisplayContent)val;
                text = content.Text;
                imageLocation = content.ImageLocation;
            }

            if (val is EESigInterfaces.ESignatureDisplayContent)
            {
                EESigInterfaces.ESignatureDisplayContent content = (EESigInterfaces.ESignatureDisplayContent)val;
                text = content.Text;
                imageLocation = content.ImageLocation;
            }

            log.Debug($"  Text: {text}; Location: {imageLocation}");

            mConsoleForm._GvForm.DisplayText = text;

            log.Debug("END");
        }

        /// <summary>
        /// Shows the console and the maximized GemView form with ink on, may turn pen control on
        /// and schedules a redraw. It then focuses the GemView form and resets the pad. Finally it
        /// zeroes the shared point count and sets m_lastActivelySign, so ActivelySigning and
        /// NewDataCheck count from an empty pad.
        /// </summary>
        internal bool Display()
        {
            log.Debug("START");
            mConsoleForm.Show();
            mConsoleForm._GvForm.WindowState = FormWindowState.Maximized;
            mConsoleForm._GvForm.IdleAppearance = GemViewDisplayIdleAppearance.Regular;
            mConsoleForm._GvForm.Show();
            mConsoleForm._GvForm.InkEnabled = true;
            // Pen control goes on here in every mode except AnyTime; DisableCapture or Hide turn it
            // off again depending on the mode.
            if (ESIConfigures.PenControlCase != PenEnableMode.AnyTime)
            {
                DeviceControl.GemViewPenEnable4PenControl = true;
            }

            // Need more time to wake up gemview. So, reduced waiting time for seeing the host window w/clearing the pad display
            StartRedrawHostViewThread(HOSTVIEW_DRAW_DELAY_MS);

            mConsoleForm._GvForm.Focus();

            // forcelly reset display
            mConsoleForm.Reset();

            //------- re-initialize them ----------
            m_nPoints = 0;
            m_lastActivelySignTime = DateTime.Now.AddHours(-1);
            m_lastActivelySign = true;
            log.Debug("END");
            return true;
        }

        /// <summary>
        /// Hides the console. The GemView form either stays shown with its idle appearance set to
        /// Default or, for Regular, is hidden; any other configured appearance leaves it as it is.
        /// </summary>
        internal void Hide()
        {
            log.Debug("START");
            mConsoleForm.Hide();
            switch (ESIConfigures.GemViewDisplayAppearance)
            {
                case GemViewDisplayIdleAppearance.Default:
                    mConsoleForm._GvForm.IdleAppearance = GemViewDisplayIdleAppearance.Default;
                    break;
                case GemViewDisplayIdleAppearance.Regular:
                    mConsoleForm._GvForm.Hide();
                    break;
            }

            // Pen control is switched off unless the mode is AnyTime and the appearance is not
            // Default.
            if ((ESIConfigures.PenControlCase != PenEnableMode.AnyTime) ||
                   (ESIConfigures.GemViewDisplayAppearance == GemViewDisplayIdleAppearance.Default))
            {
                DeviceControl.GemViewPenEnable4PenControl = false;
            }

            log.Debug("END");
        }

        /// <summary>
        /// Write-only: both SigPlus controls get the same annotation text, with annotation turned
        /// on for both the display and the saved image.
        /// </summary>
        internal string Annotation
        {
            set
            {
                log.Debug("START (set)");
                AxSIGPLUSLib.AxSigPlus sigPlus = mConsoleForm._GvForm.GetSigPlus();
                AxSIGPLUSLib.AxSigPlus dumySigPlus = mConsoleForm._GvForm.GetDumySigPlus();

                sigPlus.DisplayAnnotate = true;
                sigPlus.ImageAnnotate = true;
                sigPlus.Annotate = value;

                dumySigPlus.DisplayAnnotate = true;
                dumySigPlus.ImageAnnotate = true;
                dumySigPlus.Annotate = value;
                log.Debug("END (set)");
            }
        }

        /// <summary>
        /// The getter returns the last value set through this property, not one read back from the
        /// control. The setter passes it only to the primary SigPlus, not the dumy one.
        /// </summary>
        internal String TimeStamp
        {
            get
            {
                //  retrun the last set of image time.
                log.Debug("START (get) " + mTimestamp);
                log.Debug("END (get)");
                return mTimestamp;
            }
            set
            {
                log.Debug("START (set) " + value);
                mTimestamp = value;
                mConsoleForm._GvForm.GetSigPlus().TimeStamp = value;
                log.Debug("END (set)");
            }
        }

        /// <summary>
        /// Turns ink off. Pen control goes off too only in SigningOnly mode; other modes keep it
        /// until Hide or disposal.
        /// </summary>
        internal void DisableCapture()
        {
            log.Debug("START");

            mConsoleForm._GvForm.InkEnabled = false;

            if (ESIConfigures.PenControlCase == PenEnableMode.SigningOnly)
            {
                DeviceControl.GemViewPenEnable4PenControl = false;
            }

            log.Debug("END");
        }

        /// <summary>
        /// Answers only the HWND command (in any case) with the console's window handle, which
        /// WinForms creates if it does not exist yet; every other name gives null. A redraw is
        /// scheduled either way, but a null name throws before that.
        /// </summary>
        internal object DoCommand(string functionName, object attachment1, object attachment2, object attachment3)
        {
            object response = null;

            log.Debug("START");

            if (functionName.Equals("HWND", StringComparison.OrdinalIgnoreCase))
            {
                response = mConsoleForm.Handle;
            }

            StartRedrawHostViewThread(HOSTVIEW_DRAW_DELAY_MS);
            log.Debug("END");
            return response;
        }

        /// <summary>
        /// Sets TabletType by comparing the OCX version string part by part with 4.5.5. The first
        /// part that is higher gives 21594; the first part that is lower, or running out of parts,
        /// keeps 4. So 4.5.6 and 5.0 give 21594, while 4.5.5, 4.4.9 and 4.5 give 4. A non-numeric
        /// part throws and is logged, and TabletType is left unchanged.
        /// </summary>
        internal static void SetOCXTabletType(AxSIGPLUSLib.AxSigPlus sigPlus)
        {
            try
            {
                string ocxVersion = sigPlus.GetSigPlusVersionString();
                int[] oldTabletTypeVersion = new int[] { 4, 5, 5 };
                string[] versionFromOCX = ocxVersion.Split('.');
                short eisigTabletType = 4;  // up to 4.5.5

                for (int i = 0; i < oldTabletTypeVersion.Length; i++)
                {
                    if (versionFromOCX.Length > i)
                    {
                        var intFromocx = Convert.ToInt32(versionFromOCX[i]);
                        if (intFromocx > oldTabletTypeVersion[i])
                        {
                            eisigTabletType = 21594; // after 4.5.5
                            break;
                        }
                        else if (intFromocx < oldTabletTypeVersion[i])
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
               
                sigPlus.TabletType = eisigTabletType;
                // The log shows the type's value only when it is 4.
                log.Debug(string.Format("The SigPlue OCX version: {0}. Its TabletType set to: {1}", ocxVersion, eisigTabletType == 4 ? eisigTabletType.ToString() : "XXXX"));
            }
            catch(System.Exception ex)
            {
                log.Error($"  Exception: {ex.Message}; StackTrace: {ex.StackTrace}");
            }
        }
    }
}
