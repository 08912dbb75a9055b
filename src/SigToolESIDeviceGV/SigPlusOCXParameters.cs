using System;
using System.Runtime.InteropServices;

namespace SigToolESIDeviceGV
{
    #region SigPlus/OCX enums
    /// <summary>
    /// Signature image format to record as image file.
    /// </summary>
    [ComVisible(false)]
    public enum SigPlusImageFileFormat : Int16
    {
        /// <summary>
        /// Values are Int16 codes passed to the SigPlus control; changing any number changes the
        /// file format written.
        /// </summary>
        BMPCompressed = 0,
        BMPUncompressed = 1,
        BMPMono = 2,
        /// <summary>
        /// JPG20 and JPG100 differ only in the quality level named, 20 or 100.
        /// </summary>
        JPG20 = 3,
        JPG100 = 4,
        TIFFUncompressed = 5,
        TIFFCompressed = 6,
        WMF = 7,
        EMF = 8,
        TIFFOneBit = 9,
        TIFFOneBitInvert = 10,
        TIFFCCIT = 11
    }

    /// <summary>
    /// Types of data stored in extended data elements.
    /// </summary>
    [ComVisible(false)]
    public enum SigDataTypeEnum
    {
        RawSigData = 1,
        /// <summary>
        /// Members after RawSigData count on from 1, so ImageLocation is 4 and ShortKey is 5.
        /// </summary>
        SigDataLocation,		// Points to stored file which holds signature
        RawSigImage,    // 640. or 480
        ImageLocation,			// Points to stored file which holds image
        ShortKey
    };


    /// <summary>
    /// Events the tablet can be enabled to generate.
    /// </summary>
    internal enum SigPlusEventEnableFalgs : short
    {
        /// <summary>
        /// Single-bit flags that can be combined; the enum is declared short to match the control's
        /// parameter type.
        /// </summary>
        PenDown = 0x1,

        PenUp = 0x2,

        PenPoint = 0x4,

        AutoFire = 0x80,

        /// <summary>
        /// Combined value: PenUp 0x2 OR AutoFire 0x80 gives 0x82.
        /// </summary>
        AutoPenUp = PenUp | AutoFire,
    }

    /// <summary>
    /// Control the tablet.
    /// </summary>
    internal enum SigPlusTabletState : Int16
    {
        /// <summary>
        /// Int16 values that match the control's tablet state argument: 0 is off, 1 is on.
        /// </summary>
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// Signature encryption modes.
    /// </summary>
    internal enum SigPlusEncryptionMode : Int16
    {
        /// <summary>
        /// Numeric codes for the control's encryption mode, from 0 for no encryption up to 2.
        /// </summary>
        ClearText = 0,
        DES_40Bit = 1,
        HighSecurity = 2
    }

    /// <summary>
    /// Note:
    /// Expectations:
    ///     This structure is currently not used by the Evrinex SigPlus OLE-COM object.
    /// </summary>
    internal struct SigPlusOCXParameters
    {
        /// <summary>
        /// All key set to zero.
        /// </summary>
        internal const string DefaultKeyString = "0000000000000000";

        // --------------------
        // Open Device Parameters
        // --------------------
        ///		Hard-coded tablet type 
        ///		- APPLE and WINDOWSXP
        ///			SPWACOM = 0x1
        ///			SPPENPARTNER = 0x2
        ///			SPWACOMSERIAL = 0x3
        ///			SPWACOMUSB = 0x3
        ///			SPTOPAZ = 0x4
        ///		- WINDOWS 95 and 98
        ///			SPWACOM = 0x0
        ///			SPPENPARTNER = 0x1
        internal const short TabletType = (short)4;

        /// <summary>
        /// Hard-coded table type as a passwerod for accessing eprom set values.
        /// </summary>
        internal const short TableTypeSecretCode = 21594;

        /// <summary>
        /// Hard-coded LCD type. (no LCD = -1)
        /// As of 9/17/03.
        /// SigPlus::PRIM_TYPE_SERIAL_1024x1024: = 0x0400;  /* 1024x1024 serial */
        /// SigPlus::PRIM_TYPE_USB_1024x1024: = 0x0402;	/* 1024x1024 USB */
        /// SigPlus::PRIM_TYPE_SERIAL_800x600: = 0x0800;	/* 800x600   serial */
        /// SigPlus::PRIM_TYPE_USB_800x600: = 0x0801;		/* 800x600   USB */
        /// </summary>
        internal const short LCDType = -1;

        /// <summary>
        /// When set to TRUE time stamp information is appended to the signature data.
        /// </summary>
        internal const bool TimeStampOpt = true;
        /// <summary>
        /// Zero selects no compression of the signature data.
        /// </summary>
        internal const short NoCompression = 0;
    };
    #endregion
}
