using System.ComponentModel;

namespace SigToolESIDeviceGV
{
    /// <summary>
    /// Default Mode to prsent the GemView and to Record the Signature Image
    /// </summary>
    internal enum ESIMode
    {
        /// <summary>
        /// Default and NoConsoleWindow share the value 0, so parsing or printing 0 yields either
        /// name; compare by value, not by name.
        /// </summary>
        Default = 0,
        [Description("No console window shown on the primary display.")]
        NoConsoleWindow = 0,
        /// <summary>
        /// Only this mode shows a console window on the primary display; every other value maps to
        /// 0.
        /// </summary>
        [Description("The console window, the popup dialog box on the primary display to show/control the signing.")]
        RegularConsoleWindow = 1,
    }

    /// <summary>
    /// When the pen input on the GemView is enabled.
    /// </summary>
    internal enum PenEnableMode
    {
        /// <summary>
        /// Default and AnyTime are both 0, so an unset value means pen input is enabled at any
        /// time.
        /// </summary>
        Default = 0,
        AnyTime = 0,
        WhenGVWindowPresented = 1,
        SigningOnly = 2,
    }
}
