using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SigToolESIDeviceGV
{
    #region IGemViewDeviceService definition
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DisplayOrientation", Namespace = "http://schemas.datacontract.org/2004/07/EvrinexService")]
    [ComVisible(false)]
    public enum DisplayOrientation
    {

        [EnumMember()]
        Landscape = 0,

        [EnumMember()]
        Portrait = 1,

        [EnumMember()]
        LandscapeFlipped = 2,

        [EnumMember()]
        PortraitFlipped = 3,
    }



    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "SigToolESIDeviceGV.IGemViewDeviceService")]
    [ComVisible(false)]
    public interface IGemViewDeviceService
    {

        [OperationContractAttribute(Action = "http://tempuri.org/IGemViewDeviceService/get_GemViewDeviceVID_PID", ReplyAction = "http://tempuri.org/IGemViewDeviceService/get_GemViewDeviceVID_PIDResponse")]
        string get_GemViewDeviceVID_PID();

        [OperationContractAttribute(Action = "http://tempuri.org/IGemViewDeviceService/get_GemViewServiceState", ReplyAction = "http://tempuri.org/IGemViewDeviceService/get_GemViewServiceStateResponse")]
        ServiceControllerStatus get_GemViewServiceState();

        [OperationContractAttribute(Action = "http://tempuri.org/IGemViewDeviceService/set_GemViewServiceEnable", ReplyAction = "http://tempuri.org/IGemViewDeviceService/set_GemViewServiceEnableResponse")]
        void set_GemViewServiceEnable(bool value);

        [OperationContractAttribute(Action = "http://tempuri.org/IGemViewDeviceService/GetGemViewDisplayInfo", ReplyAction = "http://tempuri.org/IGemViewDeviceService/GetGemViewDisplayInfoResponse")]
        DisplayInfo GetGemViewDisplayInfo(int GemViewIndex);
    }
    #endregion

    #region ServiceControllerStatus
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "ServiceControllerStatus", Namespace = "http://schemas.datacontract.org/2004/07/System.ServiceProcess")]
    [ComVisible(false)]
    public enum ServiceControllerStatus
    {

        [EnumMember()]
        ContinuePending = 5,

        [EnumMember()]
        Paused = 7,

        [EnumMember()]
        PausePending = 6,

        [EnumMember()]
        Running = 4,

        [EnumMember()]
        StartPending = 2,

        [EnumMember()]
        Stopped = 1,

        [EnumMember()]
        StopPending = 3,
    }
    #endregion ServiceControllerStatus

    #region PublicEnum
    /// <summary>
    /// The signature image format to record the signature image 
    /// </summary>
    [ComVisible(false)]
    public enum SignatureImageFormat
    {
        /// <summary>
        /// Default Setting to signiure BMP type
        /// </summary>
        Default = 0,
        [Description("8-bit gray-scale BMP format. It is the default value")]
        BMP = 0,
        [Description("The color JPEG format")]
        JPG = 1,
    }

    /// <summary>
    /// Event to inform which button has been clicked.
    /// </summary>
    [ComVisible(false)]
    public delegate void ButtonClickedHandler(object sender, ButtonID buttonID);

    /// <summary>
    /// The design sove that only Those buttons made the actual sense,
    /// InkSprakle, Cancel, Wacom does not make sense
    /// </summary>
    [ComVisible(false)]
    public enum ButtonID
    {
        Previous,
        Next,
        Clear,
        Accept,
        Quit,
        PageScrollUp = 1000,
        PageScrollDown
    }

     /// <summary>
     /// Button size options.
     /// </summary>
    [ComVisible(false)]
    public enum ButtonSize
    {
        Default = Medium,
        [Description("Small button size.")]
        Small = 0,

        [Description("Medium button size.")]
        Medium,

        [Description("Large button size.")]
        Large,
    }


    /// <summary>
    /// When SigPlusCtrl widow is not loaded, what is the GemView appearance.
    /// </summary>
    [ComVisible(false)]
    public enum GemViewDisplayIdleAppearance
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = Blank,

        /// <summary>
        /// GemView is black
        /// </summary>
        [Description("The GemView display is totally blank.")]
        Blank = 0,

        /// <summary>
        /// GemView is extended desktop
        /// </summary>
        [Description("The GemView tablet display resumes its normal role as a secondary monitor.")]
        Regular = 1,

        /// <summary>
        /// Keep the top view at the GemView
        /// </summary>
        [Description("Keep the Top window active on the GemView tablet display.")]
        KeepActive
    }
    #endregion
}
