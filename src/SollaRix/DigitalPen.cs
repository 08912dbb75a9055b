using System;

using System.Drawing;
using System.Runtime.InteropServices;

namespace SollaRix
{
    /// <summary>
    /// Status of Pen Device enumerate.
    /// </summary>
    [ComVisible(false)]
    public enum PenDeviceState
    {
        /// <summary>
        /// Zero means no device, so an uninitialised state reads as NotDetected rather than Closed.
        /// </summary>
        NotDetected = 0,
        Closed = 1,
        Opened = 2,
        /// <summary>
        /// Error is a single high bit, kept apart from the small sequential states.
        /// </summary>
        Error = 0x40000000,
    };

    /// <summary>
    /// Pen buttons pressed.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum ButtonState
    {
        /// <summary>
        /// Flags enum: combine buttons with bitwise OR, e.g. Left plus Right is 5, and test them
        /// with HasFlag.
        /// </summary>
        NoButton = 0,
        LeftButton = 1,
        MiddleButton = 2,
        RightButton = 4,
    };

    /// <summary>
    /// Encryption of the device data.
    /// </summary>
    [ComVisible(false)]
    public enum DeviceEncrytion
    {
        NoEncryption = 0,
        VendorProprietary = 1,
        /// <summary>
        /// Sits far from the vendor values so new proprietary modes can be numbered after 1 without
        /// clashing.
        /// </summary>
        AES = 1000,
    };

    #region EventHandelers

    /// <summary>
    /// Event to pass state to client.
    /// </summary>
    [ComVisible(false)]
    public delegate void PenDeviceStateEventHandler(object sender, PenDeviceState args);

/// <summary>
/// Pressure unit for constant pressure signature.
/// </summary>
[ComVisible(false)]
public enum PressureUnit
{
    NotSupported = 0,

    /// <summary>
    /// Milligram and the later members take 2, 3 and 4 implicitly; inserting a member here shifts
    /// them.
    /// </summary>
    DeviceSpecific = 1,

    Milligram,

    Newton,

    Micronewton,
};

/// <summary>
/// Time stamping units.
/// </summary>
[ComVisible(false)]
public enum TimeStampUnit
{
    NotSupported = 0,

    /// <summary>
    /// Value 1 is skipped; members are numbered by hand, so keep them explicit when adding units.
    /// </summary>
    DeviceMilliseconds = 2,

    DeviceMicroseconds = 3,

    DeviceSequenceNumber = 4,

    HostMilliseconds = 5,

    HostMicroseconds = 6,
};
    #endregion

    /// <summary>
    /// Definition of digital pen device interface.
    /// </summary>
    [ComVisible(false)]
    public interface IDigitalPen
    {
        PenDeviceState State { get; }

        ValidDataRange XAxisRange { get; }

        ValidDataRange YAxisRange { get; }

        ValidDataRange PressureRange { get; }

        string Vendor { get; }

        string Product { get; }

        TimeStampUnit TimeStampUnit { get; }

        int SamplesPerSecond { get; }

        Size WritableArea { get; }

        DeviceEncrytion Encryption { get; }

        bool Open();

        void Close();

        /// <summary>
        /// Returns false when no packets can be read; penData is then not guaranteed to hold data.
        /// </summary>
        bool GetPenPackets(out PenData[] penData);

        event PenDeviceStateEventHandler PenDeviceStateChanged;
    }
}
