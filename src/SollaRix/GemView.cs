/*
 * Wraps a pen-tablet digitizer reached through the native GemViewAPIs calls. It exposes the
 * device's ranges and identity and the attached display's geometry, and it collects pen samples in
 * the background. The constructor or Initialize reads device status and capabilities into fields,
 * lets a table of known USB models override the identity, and copies a display snapshot. Open
 * starts the SDK session and a reader thread. That thread polls packets, maps them to screen
 * pixels using the display bounds and orientation, and queues PenData, which GetPenPackets drains
 * under a shared lock. Close or Dispose stops the thread and ends the session, and each state
 * change raises PenDeviceStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;

namespace SollaRix
{
    /// <summary>
    /// Remotable pen device. Its fields are written both by the caller's thread and by the reader
    /// thread started in Open, and only the packet queue is guarded by a lock.
    /// </summary>
    [ComVisibleAttribute(false), GuidAttribute("28AD34BC-B925-4894-A230-81517A907121")]
    public class GemView : MarshalByRefObject, IGemView, IDigitalPen, IDisposable
    { 
        /// <summary>
        /// Logger keyed to this class's type; SDK failures and exceptions are logged here instead
        /// of being thrown to callers.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
          (MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One known tablet model: the USB vendor and product IDs used to detect it, the product
        /// name reported for it, and its writable area size.
        /// </summary>
        private class GemViewModel
        {
            public int VID;
            public int PID;
            public string ModelName;
            public System.Drawing.Size WritableArea;

            public GemViewModel(int vid, int pid, string name, System.Drawing.Size size)
            {
                this.VID = vid;
                this.PID = pid;
                this.ModelName = name;
                this.WritableArea = size;
            }
        }
        /// <summary>
        /// Known models, scanned in order by HID presence. Several product IDs share one model name
        /// and area, so the table is searched rather than keyed.
        /// </summary>
        private static readonly GemViewModel[] _ModelInfo = 
        {
            new GemViewModel(1347, 58881, "EvrinexGV7", new System.Drawing.Size(155, 87)),
            new GemViewModel(1347, 58889, "EvrinexGV7", new System.Drawing.Size(155, 87)),
            new GemViewModel(1347, 58882, "EvrinexGV10", new System.Drawing.Size(217, 136)),
            new GemViewModel(1347, 58896, "EvrinexGV10", new System.Drawing.Size(217, 136)),
            new GemViewModel(1347, 58945, "EvrinexGV10t", new System.Drawing.Size(217, 136)),
            new GemViewModel(1347, 58883, "EvrinexGV16", new System.Drawing.Size(345, 194)),
            new GemViewModel(1347, 58897, "EvrinexGV16", new System.Drawing.Size(345, 194)),
            new GemViewModel(1704, 1056, "EvrinexTD12D", new System.Drawing.Size(256, 144)),
            new GemViewModel(1704, 1025, "EvrinexTD10", new System.Drawing.Size(217, 136))
        };
        /// <summary>
        /// Starts Closed and is assigned only inside _changeStateTo, so every change fires
        /// PenDeviceStateChanged.
        /// </summary>
        private PenDeviceState _state = PenDeviceState.Closed;
        /// <summary>
        /// Axis ranges stay all zero until _updateDeviceInfo reads them; with zeros the reader
        /// thread computes a unit count of 1 and still maps coordinates.
        /// </summary>
        private ValidDataRange _xRange = new ValidDataRange{minValue=0, maxValue=0, granularity=0};
        private ValidDataRange _yRange = new ValidDataRange { minValue = 0, maxValue = 0, granularity = 0 };
        private ValidDataRange _pRange = new ValidDataRange { minValue = 0, maxValue = 0, granularity = 0 };
        /// <summary>
        /// Vendor and product start as N/A. They are replaced first by the SDK strings and then by
        /// the model table when a known device is present.
        /// </summary>
        private string _vendor = S_NOT_AVAILABLE;
        private string _product = S_NOT_AVAILABLE;
        private TimeStampUnit _stampUnit = TimeStampUnit.HostMilliseconds;
        private int _samplesPerSecond;
        private System.Drawing.Size _writableArea = new System.Drawing.Size(0, 0);
        /// <summary>
        /// Set only when _updateDeviceInfo finds the device in Closed state; otherwise it keeps the
        /// enum's default value.
        /// </summary>
        private DeviceEncrytion _encryption;
        /// <summary>
        /// Selects the WT variants of the open, close and packet calls; _WTMouse is passed to
        /// WTopenDevice.
        /// </summary>
        bool _WTCompatible;
        bool _WTMouse;
        /// <summary>
        /// Filled by the reader thread and drained by GetPenPackets; every access goes through
        /// _lock4penDataQueue.
        /// </summary>
        private Queue<PenData> _penDataQueue = new Queue<PenData>();
        private object _lock4penDataQueue = new object();
        private System.Threading.Thread _penDataThread = null;
        /// <summary>
        /// Loop flag for _readThread. Open clears it, and Close or the thread itself sets it on
        /// idle timeout or repeated read failures.
        /// </summary>
        private bool _bExitReadThread = true;
        /// <summary>
        /// Reference time for PenData timestamps, which are milliseconds since Open.
        /// </summary>
        private System.DateTime _openTime;
        /// <summary>
        /// Last time Open or GetPenPackets ran; the reader thread closes the device when this grows
        /// older than its timeout.
        /// </summary>
        private System.DateTime _lastReadTime;
        private bool _disposed;
        /// <summary>
        /// Remoting lease set by _initializeLifetime; when present, its InitialLeaseTime replaces
        /// the default idle timeout of the reader thread.
        /// </summary>
        private ILease _lease;
        // Information of the display
        private string _dName = string.Empty;
        private string _dDescription = string.Empty;
        private string _dID = string.Empty;
        private string _dRegistryKey = string.Empty;
        /// <summary>
        /// The display fields hold a snapshot copied from GemViewDisplay by
        /// _initialGemViewRelevantInfo, and they change only when that method runs again.
        /// </summary>
        private DisplayState _dState = DisplayState.AttachedToDesktop;
        private System.Drawing.Rectangle _dBound = new System.Drawing.Rectangle(0, 0, 0, 0);   // Bounds of display can be changed dynamically
        private System.Drawing.Rectangle _dWorkingArea = new System.Drawing.Rectangle(0, 0, 0, 0);    // Working area of display can be changed dynamically
        /// <summary>
        /// Stays LandscapeFlipped until a display snapshot is copied, which selects the
        /// inverted-axes branch of the coordinate mapping.
        /// </summary>
        private DisplayOrientation _dOrientation = DisplayOrientation.LandscapeFlipped;    // Display orientation can be changed dynamically

        /// <summary>
        /// How long Close waits for the reader thread before dropping its reference and continuing.
        /// </summary>
        const int PEN_DATA_READING_THREAD_JOIN_TIMEOUT_MS = 1500;
        const int PEN_DATA_QUEUE_INIT_SIZE = 1024;
        /// <summary>
        /// Consecutive negative packet reads allowed before the reader thread stops and sets Error;
        /// a successful read resets the count.
        /// </summary>
        const int PEN_DATA_READING_ERRORS_THRESHOLD = 3;
        /// <summary>
        /// Default seconds without Open or GetPenPackets after which the reader thread stops. For
        /// example, with no lease, a caller that stops polling for over 300 s finds the state
        /// Closed.
        /// </summary>
        const int PEN_DATA_RETRIEVING_TIMEOUT_SECONDS = 300;
        const string S_NOT_AVAILABLE = "N/A";
        const string VENDOR_NAME = "Evrinex Systems Inc.";
        const int GV_PEN_DIGITIZER_VID = 0x0547;
        const int TP_PEN_DIGITIZER_VID = 0x06A8;

        #region Public Properties
        /// <summary>
        /// Properties return the values last captured. Ranges, vendor, product and display data are
        /// refreshed only by the constructor, Initialize or UpdateTabletDisplay, not by Open.
        /// </summary>
        public PenDeviceState State
        {
            get { return _state; }
        }
        
        public ValidDataRange XAxisRange
        {
            get { return _xRange; }
        }
        
        public ValidDataRange YAxisRange
        {
            get { return _yRange; }
        }
        
        public ValidDataRange PressureRange
        {
            get { return _pRange; }
        }
        
        public string Vendor
        {
            get { return _vendor; }
        }
        
        public string Product
        {
            get { return _product; }
        }
        
        public TimeStampUnit TimeStampUnit
        {
            get { return _stampUnit; }
        }

        public int SamplesPerSecond
        {
            get { return _samplesPerSecond; }
        }
        
        /// <summary>
        /// Comes only from the model table and stays 0 by 0 when no known model is present.
        /// </summary>
        public System.Drawing.Size WritableArea
        {
            get { return _writableArea; }
        }

        public string DisplayName
        {
            get { return _dName; }
        }
        
        public string DisplayDescription
        {
            get { return _dDescription; }
        }

        public string DisplayID
        {
            get { return _dID; }
        }
        
        public string DisplayRegistryKey
        {
            get { return _dRegistryKey; }
        }
        
        public DisplayState DisplayState
        {
            get { return _dState; }
        }

        public DisplayOrientation DisplayOrientation
        {
            get { return _dOrientation; }
        }

        public System.Drawing.Rectangle DisplayBounds
        {
            get { return _dBound; }
        }

        public System.Drawing.Rectangle DisplayWorkingArea
        {
            get { return _dWorkingArea; }
        }

        public DeviceEncrytion Encryption
        { 
            get { return _encryption;  }
        }

        #endregion

        #region Events
        // Declare the event
        public event PenDeviceStateEventHandler PenDeviceStateChanged;
        #endregion

        /// <summary>
        /// Queries the device before the display. A new instance therefore already reports Closed
        /// when a connected device is found, and NotDetected or Error otherwise.
        /// </summary>
        public GemView()
        {
            _updateDeviceInfo();
            _initialGemViewRelevantInfo(new GemViewDisplay());

            log.Info("The GemView Object created and its state is " + _state.ToString());
        }

        /// <summary>
        /// Same refresh as the constructor, for reuse of an existing instance; device details are
        /// re-read only when the status query leaves the state Closed.
        /// </summary>
        internal void Initialize()
        {
            _updateDeviceInfo();
            _initialGemViewRelevantInfo(new GemViewDisplay());

            log.Info("The GemView Object state is " + _state.ToString());
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closes the device once, and later calls do nothing. The finalizer passes false but takes
        /// the same path, so Close also runs from the finalizer thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                Close();
                _disposed = true;
            }
        }
        ~GemView()
        {
            Dispose(false);
        }

        #region Public operation

        /// <summary>
        /// Resets to a fresh session and returns true only when the state ends up Opened.
        /// </summary>
        public bool Open()
        {
            bool ret = false;
            int sdkRet = -1;

            log.Info("The instance state was " + _state.ToString());
            // Packets from an earlier session are discarded before anything else.
            lock (_lock4penDataQueue)
            {
                _penDataQueue.Clear();
            }
            // Reopening an open device first runs Close, which stops the old reader thread.
            if (PenDeviceState.Opened == _state)
            {
                Close();
            }
            try
            {
                sdkRet = _WTCompatible ? GemViewAPIs.WTopenDevice(_WTMouse): GemViewAPIs.openDevice();
            }
            catch (System.Exception e)
            {
                log.Fatal(e.ToString());
            }
            // An exception leaves sdkRet at -1, so it also ends in Error.
            _changeStateTo(0 != sdkRet ? PenDeviceState.Error : PenDeviceState.Opened);
            ret = (PenDeviceState.Opened == _state);
            if (ret)
            {
                // Both times must be set before the thread starts, because it checks _lastReadTime
                // on its first pass and stamps packets against _openTime.
                _lastReadTime = _openTime = System.DateTime.Now;
                _bExitReadThread = false;
                _penDataThread = new System.Threading.Thread(new System.Threading.ThreadStart(this._readThread));
                _penDataThread.Start();
            }
            log.Debug("The device opening is " + (ret ? "SUCCESSFUL" : "FAILED"));
            log.Info("The instance state updated to " + _state.ToString());
            return ret;
        }

        /// <summary>
        /// Sets the exit flag first so the reader thread leaves its loop. The join and the change
        /// to Closed happen only when the state is Opened, so a thread that already stopped itself
        /// (state Closed or Error) is not waited for.
        /// </summary>
        public void Close()
        {
            int sdkRet = -1;

            _bExitReadThread = true;

            log.Info("The instance state was " + _state.ToString());
            if (PenDeviceState.Opened == _state)
            {
                // Wait for PenData read thread exiting
                if ((null != _penDataThread) && _penDataThread.IsAlive)
                {
                    // Waits at most 1.5 s; the reference is dropped whether or not the thread
                    // finished.
                    _penDataThread.Join(PEN_DATA_READING_THREAD_JOIN_TIMEOUT_MS);
                }
                _penDataThread = null;

                _changeStateTo(PenDeviceState.Closed);
                log.Info("The instance state goes to " + _state.ToString());
            }
            try
            {
                // The SDK close runs in every state, even if the device was never opened, and
                // failures are only logged.
                sdkRet = _WTCompatible ? GemViewAPIs.WTcloseDevice() : GemViewAPIs.closeDevice();
            }
            catch (System.Exception e)
            {
                log.Fatal(e.ToString());
            }
            log.Debug(string.Format("Device{0} closing {1}",
                (_WTCompatible?"(WT mode)":string.Empty),
                (0 == sdkRet) ? "finished" : "failed"));
            log.Info("The instance state updated to " + _state.ToString());
        }

        /// <summary>
        /// Hands out everything queued so far in arrival order and empties the queue, returning
        /// false with an empty array when nothing was queued. Each call also refreshes
        /// _lastReadTime, which keeps the reader thread alive, so callers must poll at least every
        /// 300 s or within the lease time.
        /// </summary>
        public bool GetPenPackets(out PenData[] penData)
        {
            bool ret = false;
            List<PenData> packets = new List<PenData>();

            lock (_lock4penDataQueue)
            {
                // The reader thread cannot enqueue while this lock is held, so the count stays
                // exact for the loop.
                int queueSize = _penDataQueue.Count;
                if (0 < queueSize )
                {
                    for (int i = 0; i < queueSize; i++ )
                    {
                        try
                        {
                            packets.Add(_penDataQueue.Dequeue());
                            ret = true;
                        }
                        catch (InvalidOperationException ex)
                        {
                            log.Error(string.Format("Get exception when dequeue at index: {0} (Total count: {1}). Only {0} entities sent out. Exception Msg: {2}",
                                i, queueSize, ex.Message));
                            break;
                        }
                    }
                }
            }
            _lastReadTime = System.DateTime.Now;
            penData = packets.ToArray();
            return ret;
        }
        #endregion

        #region Private operation

        /// <summary>
        /// Raises PenDeviceStateChanged only on an actual change. Handlers run synchronously on the
        /// calling thread, which may be the reader thread.
        /// </summary>
        private void _changeStateTo(PenDeviceState state)
        {
            if (_state != state)
            {
                _state = state;
                // If an event has subscribed objects, raise it.
                if (PenDeviceStateChanged != null)
                {
                    PenDeviceStateChanged(this, state);
                }
            }
        }
        /// <summary>
        /// Checks every table entry, and later matches overwrite earlier ones, so with two known
        /// devices attached the last one in the table wins. A match replaces the vendor and product
        /// read from the SDK.
        /// </summary>
        private void _CustomizeDeviceInfo()
        {
            foreach (GemViewModel  model in _ModelInfo)
            {
                if ( USBDevice.IsHidDevicePresented(model.VID, model.PID) )
                {
                    _vendor = VENDOR_NAME;
                    _product = model.ModelName;
                    _writableArea = model.WritableArea;
                }
            }
        }
        /// <summary>
        /// Reads status and capabilities through one 1024-byte unmanaged buffer that every
        /// getDeviceInfo call reuses and the finally block frees.
        /// </summary>
        private void _updateDeviceInfo()
        {
            const int BUFFER_SIZE = 1024;
            int sdkRet = -1;
            IntPtr buffer = IntPtr.Zero;

            try
            {
                buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
            }
            catch (System.Exception e)
            {
                log.Fatal(e.ToString());
            }
            // An allocation failure sets Error and returns before the model table is consulted.
            if (IntPtr.Zero == buffer)
            {
                _changeStateTo(PenDeviceState.Error);
                log.Fatal("Get NULL pointer for temporary memory");
                return;
            }
            try
            {
                sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_STATUS, buffer);
                // The status query's return code is not checked; the status comes from the first
                // four bytes of the buffer.
                Int32 retStatus = (Int32)(Marshal.PtrToStructure(buffer, typeof(Int32)));
                // Undefined status values map to Error. DEVICE_CONNECTED maps to Closed and any
                // other defined value to NotDetected.
                if (Enum.IsDefined(typeof(GemViewAPIs.DeviceStatus), retStatus))
                {
                    _changeStateTo(retStatus == (int)GemViewAPIs.DeviceStatus.DEVICE_CONNECTED
                        ? PenDeviceState.Closed        // Update to closed state (wait to open next)
                        : PenDeviceState.NotDetected);
                }
                else
                {
                    _changeStateTo(PenDeviceState.Error);
                }
                if (PenDeviceState.Closed == _state)   // Request from close state only
                {
                    // Each query is checked for -1 separately, so a failed query leaves that field
                    // at its earlier value while the rest still update.
                    GemViewAPIs.AXIS axis;
                    GemViewAPIs.CryptographyType cType = GemViewAPIs.CryptographyType.NO_ENCRYPTION;
                    sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_AXIS_X, buffer);
                    if (-1 != sdkRet)
                    {
                        axis = (GemViewAPIs.AXIS)(Marshal.PtrToStructure(buffer, typeof(GemViewAPIs.AXIS)));
                        _xRange.minValue = axis.axMin;
                        _xRange.maxValue = axis.axMax;
                    }
                    sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_AXIS_Y, buffer);
                    if (-1 != sdkRet)
                    {
                        axis = (GemViewAPIs.AXIS)(Marshal.PtrToStructure(buffer, typeof(GemViewAPIs.AXIS)));
                        _yRange.minValue = axis.axMin;
                        _yRange.maxValue = axis.axMax;
                    }
                    sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_PRESSURE, buffer);
                    if (-1 != sdkRet)
                    {
                        // Pressure minValue is 0, and granularity is 0
                        _pRange.maxValue = (int)(Marshal.PtrToStructure(buffer, typeof(int)));
                    }
                    sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_VENDOR, buffer);
                    if (-1 != sdkRet)
                    {
                        // For string queries, the return value is used as the count of ANSI
                        // characters to read from the buffer.
                        _vendor = Marshal.PtrToStringAnsi(buffer, sdkRet);
                    }
                    sdkRet = GemViewAPIs.getDeviceInfo(GemViewAPIs.DeviceInfoIndex.HW_GET_PRODUCT, buffer);
                    if (-1 != sdkRet)
                    {
                        _product = Marshal.PtrToStringAnsi(buffer, sdkRet);
                    }
                    // SM4 reports as VendorProprietary and AES as AES; any other type, or a failed
                    // query, gives NoEncryption.
                    if (GemViewAPIs.getEncryptType(ref cType))
                    {
                        switch (cType)
                        {
                            case GemViewAPIs.CryptographyType.SM4:
                                _encryption = DeviceEncrytion.VendorProprietary;
                                break;
                            case GemViewAPIs.CryptographyType.AES:
                                _encryption = DeviceEncrytion.AES;
                                break;
                            default:
                                _encryption = DeviceEncrytion.NoEncryption;
                                break;
                        }
                    }
                    else
                    {
                        _encryption = DeviceEncrytion.NoEncryption;
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception here is logged, the buffer is still freed, and the model table
                // still overrides identity.
                log.Fatal(e.ToString());
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            _CustomizeDeviceInfo();
            log.Debug("The device info has been updated. It state is " + _state.ToString());
        }

        /// <summary>
        /// Reader loop started by Open. Each pass checks the idle timeout, then polls one packet: a
        /// positive size queues a mapped PenData, zero yields, and a negative size counts toward
        /// the failure threshold.
        /// </summary>
        private void _readThread()
        {
            int packetSize = 0;
            int continuousFailCounter = 0;
            GemViewAPIs.PACKET onePacket = new GemViewAPIs.PACKET();
            int penPackSize = Marshal.SizeOf(typeof(GemViewAPIs.PACKET));
            // The timeout is fixed when the thread starts, so a lease obtained later has no effect
            // until the next Open.
            double maxReadTimeOutSeconds = PEN_DATA_RETRIEVING_TIMEOUT_SECONDS;
            if ((null != _lease))
            {
                maxReadTimeOutSeconds = _lease.InitialLeaseTime.TotalSeconds;
            }
            while (false == _bExitReadThread)
            {
                // On idle timeout it sets the exit flag and the Closed state, and continue returns
                // to the loop test, which ends the thread.
                if( System.DateTime.Now.Subtract(_lastReadTime).TotalSeconds > maxReadTimeOutSeconds)
                {
                    _bExitReadThread = true;
                    _changeStateTo(PenDeviceState.Closed);
                    log.Debug(string.Format("No PenData reading over {0} seconds. The device goes to Close state",
                        maxReadTimeOutSeconds));
                    continue;
                }
                try
                {
                    packetSize = _WTCompatible ? GemViewAPIs.WTgetPackets(ref onePacket) : GemViewAPIs.getPackets(ref onePacket);
                }
                catch (System.Exception e)
                {
                    log.Fatal(e.ToString());
                }
                if (packetSize > 0)
                {
                    // Axis ranges are inclusive, so a range of 0..9999 gives 10000 units.
                    int unitX = _xRange.maxValue - _xRange.minValue + 1;
                    int unitY = _yRange.maxValue - _yRange.minValue + 1;
                    int screenX, screenY;

                    // Calculate the screen pixel on the corresponding display
                    if(DisplayOrientation.Landscape == _dOrientation)
                    {
                        // Landscape maps tablet axes straight onto the display. With unitX 10000
                        // and bounds 1920 wide at X 0, a raw X of 5000 gives 5000*1920/10000 =
                        // 960, and integer division truncates.
                        screenX = (unitX > 0 && unitY > 0) ? 
                            (onePacket.X * _dBound.Width / unitX + _dBound.X) : 0;
                        screenY = (unitX > 0 && unitY > 0) ? 
                            (onePacket.Y * _dBound.Height / unitY + _dBound.Y) : 0;
                    }
                    else if (DisplayOrientation.Portrait == _dOrientation)
                    {
                        // Portrait swaps the axes: screen X grows as raw Y falls from its maximum,
                        // and screen Y follows raw X.
                        screenX = (unitX > 0 && unitY > 0) ?
                            (((_yRange.maxValue - onePacket.Y) * _dBound.Width / unitY) + (_dBound.X)) : 0;
                        screenY = (unitX > 0 && unitY > 0) ?
                            ( ( onePacket.X * _dBound.Height / unitX) + (_dBound.Y)) : 0;
                    }
                    else if (DisplayOrientation.LandscapeFlipped == _dOrientation)
                    {
                        // LandscapeFlipped inverts both axes, so a raw X at its maximum maps to
                        // the left edge of the bounds.
                        screenX = (unitX > 0 && unitY > 0) ?
                            (((_xRange.maxValue - onePacket.X) * _dBound.Width / unitX) + _dBound.X) : 0;
                        screenY = (unitX > 0 && unitY > 0) ?
                            (((_yRange.maxValue - onePacket.Y) * _dBound.Height / unitY) + _dBound.Y) : 0;
                    }
                    else
                    {
                        // Any other orientation swaps the axes the other way: screen X follows raw
                        // Y, and screen Y grows as raw X falls from its maximum.
                        screenX = (unitX > 0 && unitY > 0) ?
                            ((onePacket.Y * _dBound.Width / unitY) + _dBound.X) : 0;
                        screenY = (unitX > 0 && unitY > 0) ?
                            (((_xRange.maxValue - onePacket.X) * _dBound.Height / unitX) + _dBound.Y) : 0;
                    }
                    // Convert unit:100 ns into millisecond
                    PenData penData = new PenData(onePacket.X, onePacket.Y, onePacket.Press,
                        (int)((System.DateTime.Now.Subtract(_openTime).Ticks) / 10000),
                        screenX, screenY, Components.Tablet.ButtonState.NoButton);
                    // Queued under the same lock GetPenPackets drains with. The timestamp divides
                    // ticks since Open by 10000, so 2.5 s is 25,000,000 ticks and gives 2500.
                    lock (_lock4penDataQueue)
                    {
                        _penDataQueue.Enqueue(penData);
                    }
                    // Only consecutive failures count, so any good packet resets the counter.
                    continuousFailCounter = 0;
                }
                else if (0 == packetSize) // No new data
                {
                    // Every empty poll is logged at Info level, and Sleep(0) only gives up the
                    // rest of the time slice, so polling resumes at once.
                    log.Info(string.Format("Pack size: {0}", packetSize));
                    System.Threading.Thread.Sleep(0);   // Relinquish
                }
                else    // Failed to get new data packet
                {
                    log.Error(string.Format("Failed to get the packets. Pack size: {0}", packetSize));
                    // With a threshold of 3, the first two failures just yield, and the third
                    // stops the thread and sets Error.
                    if (PEN_DATA_READING_ERRORS_THRESHOLD <= ++continuousFailCounter)
                    {
                        log.Fatal(string.Format("Failed {0} times to get the packets. The connection to device is shutdown",
                            continuousFailCounter));
                        _bExitReadThread = true;
                        _changeStateTo(PenDeviceState.Error);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(0);   // Relinquish
                    }
                }
            }
        }

        /// <summary>
        /// Copies a display snapshot into the display fields, and a null display leaves them all
        /// unchanged. The reader thread reads _dBound and _dOrientation without a lock, so a copy
        /// made while it runs takes effect on its next packet.
        /// </summary>
        private void _initialGemViewRelevantInfo(GemViewDisplay display)
        {
            if(null != display)
            {
                _dName = display.Name;
                _dDescription = display.Description;
                _dID = display.ID;
                _dRegistryKey = display.RegisteyKey;
                _dState = display.State;
                _dOrientation = display.Orientation;
                _dBound = display.Bounds;
                _dWorkingArea = display.WorkingArea;
            }
        }

        /// <summary>
        /// Fetches the remoting lease from MarshalByRefObject and keeps it so the reader thread's
        /// idle timeout can follow the lease's initial time; it only logs the lease settings.
        /// </summary>
        private void _initializeLifetime()
        {
            _lease = (ILease)InitializeLifetimeService();
            if (null != _lease)
            {
                log.Debug(string.Format("Original InitialLeaseTime: {0}; RenewOnCallTime: {1}; SponsorshipTimeout: {2}",
                    _lease.InitialLeaseTime, _lease.RenewOnCallTime, _lease.SponsorshipTimeout));
            }
        }

        /// <summary>
        /// Static check for any known model on USB that stops at the first match; unlike
        /// _CustomizeDeviceInfo it changes no fields.
        /// </summary>
        internal static bool IsAnyPenTabletDeviceExisted()
        {
            bool ret = false;
            foreach (GemViewModel model in _ModelInfo)
            {
                if (USBDevice.IsHidDevicePresented(model.VID, model.PID))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Refreshes display geometry for an existing instance, and returns false without changing
        /// anything when display is null.
        /// </summary>
        private bool UpdateTabletDisplay(GemViewDisplay display)
        {
            bool ret = false;
            if (null != display)
            {
                _initialGemViewRelevantInfo(display);
                ret = true;
            }
            return ret;
        }
        #endregion
    }
}
