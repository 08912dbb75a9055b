/*
 * Works out whether the process runs in a remote session and which protocol it uses, then reads
 * the client's IPv4 address or the session user name. IsWTSSession decides in stages: the Windows
 * Forms terminal-session flag means RDP, otherwise the WF API's active protocol is tried, then
 * Settings.GetVMwareViewClientProtocol. The getter stores its answer in the shared static
 * _SessionProtocol. GetCurrentSessionClientAddress reads IsWTSSession first so that field is
 * current before it chooses a query API. Both public methods return an empty string when no
 * session is detected or a query fails.
 */
using log4net;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SollaRix
{
    [ComVisible(false)]
    public class WTSSessionInfo
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by all callers and overwritten by each read of IsWTSSession. Starts as
        /// WFProtocolNone.
        /// </summary>
        static WinAPIs.WF_PROTOCOL _SessionProtocol = WinAPIs.WF_PROTOCOL.WFProtocolNone;


        /// <summary>
        /// VMware View client-3.5.x with PCoIP protocol: SystemInformation.TerminalServerSession == false;
        /// VMware View client-3.5.x with Blast protocol: SystemInformation.TerminalServerSession == False;
        /// </summary>
        public static bool IsWTSSession
        {
            get
            {
                // Every read of the property reruns all probes and logs, since nothing is cached.
                bool _isWTS = SystemInformation.TerminalServerSession;
                if (!_isWTS)
                {
                    try
                    {
                        // Picks the 64-bit or 32-bit entry point to match the process bitness. If
                        // the call throws, _SessionProtocol keeps whatever value the previous read
                        // left, and the comparison below uses that.
                        _SessionProtocol = (WinAPIs.WF_PROTOCOL)(Environment.Is64BitProcess ? WinAPIs.WFGetActiveProtocol64(WinAPIs.WTS_CURRENT_SESSION) : WinAPIs.WFGetActiveProtocol(WinAPIs.WTS_CURRENT_SESSION));
                    }
                    catch (Exception ex)
                    {
                        log.Debug(string.Format("Failed to try WFAPI---Exception Msg: '{0}'", ex.Message));
                    }
                    // Only an ICA answer counts as a session at this stage. Any other value falls
                    // through to the settings probe.
                    _isWTS = WinAPIs.WF_PROTOCOL.WFProtocolICA == _SessionProtocol;

                    // Detect the protocol of the current session
                    log.Debug(string.Format("WFGetActiveProtocol returns: {0}", _SessionProtocol));
                    if (!_isWTS)
                    {
                        _SessionProtocol = Settings.GetVMwareViewClientProtocol();
                        // Any protocol other than WFProtocolNone from settings marks the session
                        // as remote, and that value is what GetCurrentSessionClientAddress
                        // switches on.
                        _isWTS = _SessionProtocol != WinAPIs.WF_PROTOCOL.WFProtocolNone;
                        log.Debug(string.Format("The VMware View client protocol: {0}", _SessionProtocol));
                    }
                }
                else
                {
                    // if SystemInformation.TerminalServerSession returns TRUE, it's the seesion of RDP.
                    _SessionProtocol = WinAPIs.WF_PROTOCOL.WFProtocolRDP;
                    log.Debug(string.Format("System.Windows.Forms.SystemInformation.TerminalServerSession returns TRUE.  Adjust the session protocol to: {0}", _SessionProtocol));
                }
                return _isWTS;
            }
        }
        public static string GetCurrentSessionClientAddress()
        {
            string _ipv4 = string.Empty;
            // Reads the property rather than the field because the getter is what refreshes
            // _SessionProtocol. The switch below handles only ICA and RDP, so any other protocol
            // from settings yields an empty string.
            if (IsWTSSession)
            {
                log.Debug(string.Format("_SessionProtocol: {0}", _SessionProtocol));
                switch (_SessionProtocol)
                {
                    case WinAPIs.WF_PROTOCOL.WFProtocolICA:
                        {
                            try
                            {
                                IntPtr _ptr = IntPtr.Zero;
                                uint _bytecnt = 0;
                                WinAPIs.WTS_CLIENT_ADDRESS _ClientAddress = new WinAPIs.WTS_CLIENT_ADDRESS();
                                // Calls the WF query entry point matching the process bitness. A
                                // true result that reports zero bytes is treated as failure.
                                if ((Environment.Is64BitProcess ?
                                     WinAPIs.WFQuerySessionInformation64(WinAPIs.WTS_CURRENT_SERVER_HANDLE, WinAPIs.WTS_CURRENT_SESSION, WinAPIs.WF_INFO_CLASS.WFClientAddress, out _ptr, out _bytecnt) :
                                     WinAPIs.WFQuerySessionInformation(WinAPIs.WTS_CURRENT_SERVER_HANDLE, WinAPIs.WTS_CURRENT_SESSION, WinAPIs.WF_INFO_CLASS.WFClientAddress, out _ptr, out _bytecnt)
                                    ) && _bytecnt > 0)
                                {
                                    // Copies the native buffer into a managed WTS_CLIENT_ADDRESS
                                    // before the buffer is freed below.
                                    _ClientAddress = (WinAPIs.WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(_ptr, _ClientAddress.GetType());
                                    if (WinAPIs.AF_INET == _ClientAddress.AddressFamily)
                                    {
                                        // For AF_INET the four IPv4 octets sit at indexes 2
                                        // through 5 of Address. Each byte is printed in decimal
                                        // and joined with dots. Any other family is only logged
                                        // and leaves the result empty.
                                        _ipv4 = _ClientAddress.Address[2] + "." + _ClientAddress.Address[3] + "." + _ClientAddress.Address[4] + "." + _ClientAddress.Address[5];
                                        log.Debug(string.Format("SUCCESS (IP: {0})---Data size: {1}; Address raw data: {2}", _ipv4, _bytecnt, string.Join("-", new System.Collections.Generic.List<byte>(_ClientAddress.Address).ConvertAll(i => i.ToString()).ToArray())));
                                    }
                                    else
                                    {
                                        log.Debug(string.Format("FAILED---Resturn Address Family: {0}; Data size: {1}; Address raw data: {2}", _ClientAddress.AddressFamily, _bytecnt, string.Join("-", new System.Collections.Generic.List<byte>(_ClientAddress.Address).ConvertAll(i => i.ToString()).ToArray())));
                                    }
                                    // Frees the buffer through the same bitness-matched library
                                    // that allocated it. The RDP branch uses the Terminal Services
                                    // free function instead.
                                    if (Environment.Is64BitProcess)
                                    {
                                        WinAPIs.WFFreeMemory64(_ptr);
                                    }
                                    else
                                    {
                                        WinAPIs.WFFreeMemory(_ptr);
                                    }
                                }
                                else
                                {
                                    log.Debug(string.Format("FAILED: Data size: {0}", _bytecnt));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // Any exception from the native calls is caught without logging,
                            // leaving _ipv4 empty.
                            break;
                        }
                    case WinAPIs.WF_PROTOCOL.WFProtocolRDP:
                        {
                            uint _bytecnt = 0;
                            IntPtr _ptr = IntPtr.Zero;
                            WinAPIs.WTS_CLIENT_ADDRESS _ClientAddress = new WinAPIs.WTS_CLIENT_ADDRESS();
                            // Same flow as the ICA branch, but through the Windows Terminal
                            // Services API, which has a single entry point for both bitnesses.
                            if (WinAPIs.WTSQuerySessionInformation(WinAPIs.WTS_CURRENT_SERVER_HANDLE, WinAPIs.WTS_CURRENT_SESSION, WinAPIs.WTS_INFO_CLASS.WTSClientAddress, out _ptr, out _bytecnt) && _bytecnt > 0)
                            {
                                _ClientAddress = (WinAPIs.WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(_ptr, _ClientAddress.GetType());
                                if (WinAPIs.AF_INET == _ClientAddress.AddressFamily)
                                {
                                    _ipv4 = _ClientAddress.Address[2] + "." + _ClientAddress.Address[3] + "." + _ClientAddress.Address[4] + "." + _ClientAddress.Address[5];
                                    log.Debug(string.Format("SUCCESS (IP: {0})---Data size: {1}; Address raw data: {2}", _ipv4, _bytecnt, string.Join("-", new System.Collections.Generic.List<byte>(_ClientAddress.Address).ConvertAll(i => i.ToString()).ToArray())));
                                }
                                else
                                {
                                    log.Debug(string.Format("FAILED---Resturn Address Family: {0}; Data size: {1}; Address raw data: {2}", _ClientAddress.AddressFamily, _bytecnt, string.Join("-", new System.Collections.Generic.List<byte>(_ClientAddress.Address).ConvertAll(i => i.ToString()).ToArray())));
                                }
                                // Released only on the success path, after the managed copy has
                                // been made.
                                WinAPIs.WTSFreeMemory(_ptr);
                            }
                            else
                            {
                                log.Debug(string.Format("FAILED: Data size: {0}", _bytecnt));
                            }
                            break;
                        }
                }
            }
            else
            {
                log.Debug(string.Format("IsWTSSession is false"));
            }

            return _ipv4;
        }

        public static string GetCurrentSessionUserName()
        {
            string _user = string.Empty;
            // Uses IsWTSSession only to decide whether to query at all. The user name is fetched
            // through the Terminal Services API whichever protocol was detected.
            if (IsWTSSession)
            {
                uint bytesReturned;
                IntPtr buffer = IntPtr.Zero;
                if (WinAPIs.WTSQuerySessionInformation(WinAPIs.WTS_CURRENT_SERVER_HANDLE, WinAPIs.WTS_CURRENT_SESSION, WinAPIs.WTS_INFO_CLASS.WTSUserName, out buffer, out bytesReturned)
                    && bytesReturned > 0)
                {
                    // Reads the buffer as a null-terminated ANSI string. The native buffer is
                    // freed right after, so only the managed copy survives.
                    _user = Marshal.PtrToStringAnsi(buffer);
                    WinAPIs.WTSFreeMemory(buffer);
                }
            }
            return _user;
        }
    }//class WTSSessionInfo
}//namespace
