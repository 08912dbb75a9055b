using System;
using System.ComponentModel;

using System.Drawing;
using System.ServiceModel;

using System.Runtime.InteropServices;
using SigToolESIDeviceGV;


namespace SollaRix
{
    /// <summary>
    /// Possible orientations of the display.
    /// </summary>
    [ComVisible(false)]
    [Guid("4C11CE5B-4995-4627-8B29-9DC7F8BC472C")]
    public enum DisplayOrientation
    {
        /// <summary>
        /// Order gives the values 0 to 3, matching the service contract DisplayOrientation by
        /// number; a cast between the two depends on this order.
        /// </summary>
        Landscape,          // clockwise  0  degree            capture mode none
        Portrait,           // clockwise  90 degree            capture mode Centered
        LandscapeFlipped,   // clockwise  180 degree           capture mode Centered
        PortraitFlipped     // clockwise  270(-90) degree      capture mode Centered
    };

    /// <summary>
    /// All possible display states.
    /// </summary>
    [Flags]
    [ComVisible(false)]
    public enum DisplayState
    {
        /// <summary>
        /// Bit values are spaced apart and combined with OR, e.g. attached and primary together is
        /// 0x5.
        /// </summary>
        AttachedToDesktop = 0x00000001,

        PrimaryDevice = 0x00000004,

        /// <summary>
        /// Remote is the bit that the Remote property of IGemViewDeviceInterface reports on.
        /// </summary>
        Remote = 0x04000000,
    }

    /// <summary>
    /// Defenition of GemView display device interface.
    /// </summary>
    [ComVisible(false)]
    public interface IGemViewDeviceInterface
    {
        /// <summary>
        /// Display Name
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Paht string to locate the tablet PC display device.
        /// </summary>
        string DisplayDeviceID { get; }

        /// <summary>
        /// GV gisplay orientation.
        /// </summary>
        DisplayOrientation DisplayOrientation { get; }

        /// <summary>
        /// If the display is present and is active
        /// </summary>
        bool Present { get; }

        /// <summary>
        /// The display reside on a remote computer rather than on current machine.
        /// </summary>
        bool Remote { get; }

        /// <summary>
        /// Boundary of GV display.
        /// </summary>
        Rectangle DisplayBounds { get; }

        /// <summary>
        /// Working area of GV display area.
        /// </summary>
        Rectangle DisplayWorkingArea { get; }

        /// <summary>
        /// Pen input handling.
        /// </summary>
        bool PenEnable { get; set; }

        /// <summary>
        /// Display backlight control.
        /// </summary>
        bool DisplayBlank { get; set; }
    }

    #region EventHandelers
    /// <summary>
    /// Event to inform that new display has been extended.
    /// </summary>
    [ComVisible(false)]
    public delegate void GemViewDisplayChangedHandler(object sender, string DisplayName);
    #endregion
}
