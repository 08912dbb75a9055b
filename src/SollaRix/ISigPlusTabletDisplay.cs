using System.Linq;

using System.Drawing;
using System.Runtime.InteropServices;
using AxSIGPLUSLib;

namespace SollaRix
{
    #region EventHandlers
    /// <summary>
    /// Signature pad events.
    /// </summary>
    [ComVisible(false)]
    public delegate void PacketHandler(object sender, int X, int Y, int P);
    #endregion

    #region Interfaces
    /// <summary>
    /// Defnition of tablet display interface.
    /// </summary>
    [ComVisible(false)]
    public interface ISigPlusTabletDisplay
    {
        /// <summary>
        /// Return X/Y/P signature packet when digitizing pen interact with signature pad display area.
        /// </summary>
        event PacketHandler Packet;

        /// <summary>
        /// Return base object.
        /// </summary>
        AxSigPlus SigPlusRCW { get; }

        /// <summary>
        /// Signing ON/OFF.
        /// </summary>
        bool SigCapture { get; set; }

        /// <summary>
        /// Signature data.
        /// </summary>
        string SigString { get; set; }

        /// <summary>
        /// Clear the display.
        /// </summary>
        void Clear();

        /// <summary>
        /// Assign backgound image from
        /// </summary>
        bool SetBackgroundImageFile(string path);
        /// <summary>
        /// Like SetBackgroundImageFile, it reports with a bool whether the image was applied.
        /// </summary>
        bool SetBackgroundImage(Image image);

        /// <summary>
        /// Renders the captured signature at the given pixel size, e.g. 1000 by 350 with
        /// ESIDefaults; bTimeStampe says whether the time stamp goes into the image.
        /// </summary>
        Image GetSignatureImage(int width, int height, bool bTimeStampe);
    }
    #endregion
}
