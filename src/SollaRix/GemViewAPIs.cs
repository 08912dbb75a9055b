using System;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// Declarations of the native entry points in VIEW_SIGN.dll; SetLastError on each lets a zero
    /// or false result be followed by Marshal.GetLastWin32Error.
    /// </summary>
    internal class GemViewAPIs
    {
        /// The return status enumeration returned by the functional API calls.
        public enum DeviceStatus
        {
            /// The device is connected.
            DEVICE_CONNECTED = 0,
            /// The device not connected.
            DEVICE_NOT_CONNECTED = 1,
        }

        /// <summary>
        /// Vendor product string length.
        /// </summary>
        public const int VENDOR_PRODUCT_LENGTH = 40;
        /// <summary>
        /// Device ID length.
        /// </summary>
        public const int DEVICE_UID_LENGTH = 16;

        /// <summary>
        /// Default minimum X axis value.
        /// </summary>
        public const int DEFAULT_AXIS_MIN_X = 0;
        /// <summary>
        /// Default maximum X axis value.
        /// </summary>
        public const int DEFAULT_AXIS_MAX_X = 10262;
        /// <summary>
        /// Default minimum Y axis value.
        /// </summary>
        public const int DEFAULT_AXIS_MIN_Y = 0;
        /// <summary>
        /// Default maximum Y axis value.
        /// </summary>
        public const int DEFAULT_AXIS_MAX_Y = 7422;

        /// The input index for the DevcieInfo structure. The index must be these defined index values.
        public enum DeviceInfoIndex
        {
            /// The value returned by the getDeviceInfo call is the connected pentablet status.
            HW_GET_STATUS = 1,
            /// The AXIS structure result returned by the getDeviceInfo call is the X axis infomation of the devcie.
            HW_GET_AXIS_X,
            /// The AXIS structure result returned by the getDeviceInfo call is the Y axis infomation of the devcie.
            HW_GET_AXIS_Y,
            /// The maximum pressure value.
            HW_GET_PRESSURE,
            /// <summary>
            /// The structure written for these indexes is not shown; the caller must pass a buffer
            /// large enough, e.g. VENDOR_PRODUCT_LENGTH bytes for vendor or product text.
            /// </summary>
            HW_GET_VENDOR,
            /// <summary>
            /// Uses the same buffer rule as HW_GET_VENDOR.
            /// </summary>
            HW_GET_PRODUCT,
            /// <summary>
            /// Numbering continues from HW_GET_PRESSURE, so inserting or reordering members shifts
            /// the values the driver receives.
            /// </summary>
            HW_GET_DRV_VER,
            /// <summary>
            /// Pairs with the VID_PID structure as the output layout.
            /// </summary>
            HW_GET_VID_PID,
            /// <summary>
            /// The buffer must hold DEVICE_UID_LENGTH, 16 bytes.
            /// </summary>
            HW_GET_DEVICE_UID,
        }

        /// AXIS structure is used for describing one particular input device axis.
        /// It is used in input device requests relating to axis operations and values reporting.
        public struct AXIS
        {
            /// Specifies an integer whose value is zero. 
            public int axMin;
            /// Specifies an integer whose value is the maximum axis range. 
            public int axMax;
            /// Specifies an integer whose value is axis units format.
            /// TU_CENTIMETERS or TU_INCHES are valid unit(the definition can be found in pkt.h) 
            public int axUnits;
            /// Specifies an unsigned integer indicating axis data resolution.
            public uint axResolution;
        }


        /// Represents the pen data packet in the driver queue.
        public struct PACKET
        {
            /// The button status.
            public int btn;
            /// The X coordinate of the stylus position.
            public int X;
            /// The Y coordinate of the stylus position.
            public int Y;
            /// The pressure value of the stylus position.
            public int Press;
        }

        /// <summary>
        /// Field order and uint width must match the native layout, since the driver writes into
        /// this structure through a raw pointer.
        /// </summary>
        public struct VID_PID
        {
            /// <summary>
            /// Vendor identifier as reported by the driver.
            /// </summary>
            public uint VID;
            /// <summary>
            /// Product identifier as reported by the driver.
            /// </summary>
            public uint PID;
        }

        /// The cryptography type enumeration.
        public enum CryptographyType : byte
        {
            /// <summary>
            /// Zero selects no encryption; the other members take 1 and 2 by implicit numbering and
            /// are sent to the driver as single bytes.
            /// </summary>
            NO_ENCRYPTION = 0,
            /// <summary>
            /// Encryption type 1 as sent to the driver.
            /// </summary>
            SM4,
            /// <summary>
            /// Encryption type 2 as sent to the driver.
            /// </summary>
            AES,
        }

        /// This function is to return a value set by input index.
        ///
        /// @param nIndex
        ///        One of defined values in DeviceInfoIndex.
        /// @param outputBufer
        ///        A pointer to the return value by input index.
        /// @return
        ///        If the function call succeeds, the return value is not 0 which means the value set have been stored in the output buffer.
        ///        If the function fails, the output buffer won't be modified. To get extended error information, call GetLastError.
        ///
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int getDeviceInfo(DeviceInfoIndex nIndex, IntPtr output);


        /// Open the device. It must be called before any other function in an 
        /// application is called and after the ::WTInfo function returns a nonzero value for the device context.
        ///		
        /// @return
        ///        If the function call succeeds, the return value is a non-zero value and device is ready for operation.
        ///        If the function fails, the return value is zero. To get extended error information, call GetLastError.
        ///		
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int openDevice();


        /// Close the device and free the system resource allocated for the device.
        ///	
        /// @return
        ///        If the function call succeeds, the return value is a non-zero value.
        ///        If the function fails, the return value is zero. To get extended error information, call GetLastError.
        ///		
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int closeDevice();


        /// Get available packets from device.
        ///
        /// @param penPacket
        ///        A pointer to the pen data packet queue.
        /// @return
        ///        If the function call succeeds, the return value is the number of available packets obtained from device.
        ///        If the function fails, the return value is zero. To get extended error information, call GetLastError.
        ///
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int getPackets(ref PACKET penPacket);

        /// <summary>
        /// Variant of openDevice that takes a flag passed as withMouse; as a bool parameter it is
        /// marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int WTopenDevice(bool withMouse);

        /// <summary>
        /// Companion to WTopenDevice.
        /// </summary>
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int WTcloseDevice();

        /// <summary>
        /// Companion to WTopenDevice; fills the single PACKET passed by reference.
        /// </summary>
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern int WTgetPackets(ref PACKET penPacket);

        /// <summary>
        /// The bool return is marshalled as a 4-byte Win32 BOOL; on false the type passed in may be
        /// left unchanged.
        /// </summary>
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern bool getEncryptType(ref CryptographyType cryptoType);

        /// <summary>
        /// Returns false when the driver rejects the type; the reason comes from GetLastError.
        /// </summary>
        [DllImport("VIEW_SIGN.dll", SetLastError = true)]
        public static extern bool setEncryptType(CryptographyType cryptoType);

        /// <summary>
        /// All members are static; an instance carries no state.
        /// </summary>
        public GemViewAPIs()
        {
        }

    } // ends class GemViewAPIs {}

} // ends namespace SollaRix
