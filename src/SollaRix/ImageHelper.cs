/*
 * Captures pixels from a display or from one window through GDI calls wrapped in WinAPIs and
 * returns them as managed Images. The Screen-and-Size overload does the screen work: it opens a DC
 * on the display device, copies a region into a compatible bitmap and converts that to an Image.
 * The other screen overloads find a Screen by device name or default the size to the screen's
 * configuration bounds. CaptureWindowView has the window render itself with PrintWindow into a
 * memory bitmap sized to its client area, optionally scaled to physical pixels; failures are
 * logged, null is returned and created GDI handles are released.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Reflection;
using log4net;
using System.Windows.Forms;
using SigToolESIDeviceGV;

namespace SollaRix
{
    [ComVisible(false)]
    public class ImageHelper
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns null for a null screen, a DC that cannot be created, or any exception. BitBlt
        /// does not stretch, so a size smaller than the source region keeps only its top-left part.
        /// </summary>
        public static Image GetScreenImage(Screen sc, Size size)
        {
            Image img = null;
            if (sc == null)
            {
                log.Error(String.Format("Invaid parameter Screen"));
                return img;
            }
            IntPtr sourceDC = IntPtr.Zero;
            IntPtr targetDC = IntPtr.Zero;
            IntPtr targetBitmap = IntPtr.Zero;
            IntPtr targetHdc = IntPtr.Zero;

            try
            {
                sourceDC = WinAPIs.CreateDC(sc.DeviceName, null, null, IntPtr.Zero);
                if (sourceDC == IntPtr.Zero)
                {
                    log.Error(String.Format("Couldn't create DC for {0}", sc.DeviceName));
                    return img;
                }
                targetDC = WinAPIs.CreateCompatibleDC(sourceDC);
                targetBitmap = WinAPIs.CreateCompatibleBitmap(sourceDC, size.Width, size.Height);
                // The bitmap must be selected into targetDC before the BitBlt calls so that they
                // draw into it.
                WinAPIs.SelectObject(targetDC, targetBitmap);

                Bitmap bmp = new Bitmap(size.Width, size.Height);
                Graphics targetGfx = Graphics.FromImage(bmp);
                targetHdc = targetGfx.GetHdc();
                WinAPIs.BitBlt(targetDC,
                         0, 0, size.Width, size.Height,
                       targetHdc,
                        0, 0,
                         WinAPIs.TernaryRasterOperations.WHITENESS);
                targetGfx.ReleaseHdc(targetHdc);
                targetHdc = IntPtr.Zero;
                targetGfx.Dispose();
                bmp.Dispose();
                // The source offset is the configuration bounds minus the screen bounds: if both
                // start at (1920,0) the copy starts at (0,0) on the display's own DC, and a
                // configuration origin 100 pixels further right starts it at (100,0).
                Rectangle adjustWorkingArea = sc.GetConfigurationBounds();

                WinAPIs.BitBlt(targetDC, 0, 0,                      //Target
                         size.Width, size.Height,
                         sourceDC,
                        adjustWorkingArea.X - sc.Bounds.X,               //Source
                        adjustWorkingArea.Y - sc.Bounds.Y,
                         WinAPIs.TernaryRasterOperations.SRCCOPY | (WinAPIs.TernaryRasterOperations)0x40000000);

                // targetBitmap is still deleted in finally after the Image is made from it.
                img = Image.FromHbitmap(targetBitmap);
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Exception Msg: {0}; Screen: {1}", ex.Message, sc));
                img = null;
            }
            finally
            {
                // Each handle is freed only if it was created; targetHdc is zeroed right after
                // ReleaseHdc, so the finally block normally skips it.
                if (sourceDC != IntPtr.Zero)
                    WinAPIs.DeleteDC(sourceDC);
                if (targetDC != IntPtr.Zero)
                    WinAPIs.DeleteDC(targetDC);
                if (targetHdc != IntPtr.Zero)
                    WinAPIs.DeleteObject(targetHdc);
                if (targetBitmap != IntPtr.Zero)
                    WinAPIs.DeleteObject(targetBitmap);

            }
            return img;
        }

        /// <summary>
        /// Captures the whole configuration bounds of sc at their own size.
        /// </summary>
        public static Image GetScreenImage(Screen sc)
        {
            Rectangle adjustWorkingArea = sc.GetConfigurationBounds();
            return GetScreenImage(sc, adjustWorkingArea.Size);
        }

        /// <summary>
        /// Device names compare case-insensitively and the loop does not stop at a match, so with
        /// repeated names the last matching screen wins; null is returned when none match.
        /// </summary>
        public static Image GetScreenImage(string displayName)
        {
            Image img = null;
            Screen[] scs = Screen.AllScreens;
            foreach (Screen sc in scs)
            {
                if (String.Compare(sc.DeviceName, displayName, true) == 0)
                {
                    img = GetScreenImage(sc);
                }
            }
            return img;
        }

        /// <summary>
        /// Same lookup as the overload above, passing the requested size through.
        /// </summary>
        public static Image GetScreenImage(string displayName, System.Drawing.Size size)
        {
            Image img = null;
            Screen[] scs = Screen.AllScreens;
            foreach (Screen sc in scs)
            {
                if (String.Compare(sc.DeviceName, displayName, true) == 0)
                {
                    img = GetScreenImage(sc, size);
                }
            }
            return img;
        }

        /// <summary>
        /// Every early return after GetWindowDC succeeds releases the window DC before returning
        /// null.
        /// </summary>
        public static Image CaptureWindowView(int hWnd, bool bScaleAware)
        {
            Image image = null;
            WinAPIs.RECT window_rect = new WinAPIs.RECT();
            WinAPIs.RECT client_rect = new WinAPIs.RECT();
            IntPtr windowHandle = new IntPtr(hWnd);
            log.Debug(String.Format("Start processing window handle 0X{0}", windowHandle.ToString("X")));
            //Retrieves the device context (DC) for the entire window, including title bar, menus, and scroll bars
            IntPtr windowDC = WinAPIs.GetWindowDC(windowHandle);
            if (windowDC == IntPtr.Zero)
            {
                log.Error(String.Format("Couldn't get DC from handle 0X{0}", hWnd.ToString("X")));
                return image;
            }
            log.Debug(String.Format("Got the window DC 0X{0}", windowDC.ToString("X")));
            if (!WinAPIs.GetWindowRect(windowHandle, out window_rect))
            {
                log.Error(String.Format("Couldn't get window size for 0X{0}", hWnd.ToString("X")));
                WinAPIs.ReleaseDC(windowHandle, windowDC);
                return image;
            }
            // Windows with zero or negative width or height are rejected before any bitmap is
            // made.
            if (window_rect.Right - window_rect.Left <= 0 || window_rect.Bottom - window_rect.Top <= 0)
            {
                log.Error(String.Format("Zero window size for 0X{0}", hWnd.ToString("X")));
                WinAPIs.ReleaseDC(windowHandle, windowDC);
                return image;
            }
            int rectWidth = window_rect.Right - window_rect.Left;
            int rectHeight = window_rect.Bottom - window_rect.Top;

            //Remove the title bar
            client_rect = window_rect;
            WinAPIs.POINT clientOrigin = new WinAPIs.POINT();
            // clientOrigin starts at (0, 0), so ClientToScreen yields the client origin on screen.
            // GetClientRect returns a rectangle based at 0,0, and adding that origin moves it into
            // screen coordinates. If either call fails, the whole window rectangle is used.
            if (!WinAPIs.GetClientRect(windowHandle, out client_rect) || !WinAPIs.ClientToScreen(windowHandle, ref clientOrigin))
            {
                // if Failed
                client_rect = window_rect;
            }
            else
            {
                client_rect.Left = clientOrigin.X;
                client_rect.Right += client_rect.Left;
                client_rect.Top = clientOrigin.Y;
                client_rect.Bottom += client_rect.Top;
            }

            // Scales by physical pixel size over Screen.Bounds for the window's screen: a display
            // 2560 pixels wide reported as 1280 gives factorX = 2, so a client span from 108 to
            // 908 becomes 216 to 1816, 1600 pixels wide.
            if (bScaleAware)
            {
                Screen sc = Screen.FromHandle(windowHandle);
                Size pixelsSize = GemViewDisplay.GetDisplaySize(sc.DeviceName);
                double factorX = (double)pixelsSize.Width / (double)sc.Bounds.Width;
                double factorY = (double)pixelsSize.Height / (double)sc.Bounds.Height;

                window_rect.Left = (int)(window_rect.Left * factorX);
                window_rect.Top = (int)(window_rect.Top * factorY);
                window_rect.Right = (int)(window_rect.Right * factorX);
                window_rect.Bottom = (int)(window_rect.Bottom * factorY);

                client_rect.Left = (int)(client_rect.Left * factorX);
                client_rect.Top = (int)(client_rect.Top * factorY);
                client_rect.Right = (int)(client_rect.Right * factorX);
                client_rect.Bottom = (int)(client_rect.Bottom * factorY);
            }

            // The bitmap size comes from the client rectangle alone, after any scaling.
            rectWidth = client_rect.Right - client_rect.Left;
            rectHeight = client_rect.Bottom - client_rect.Top;

            //Create a readable memory IntPtr that'll be used for the printing
            IntPtr memoryDC = WinAPIs.CreateCompatibleDC(windowDC);
            if (memoryDC == IntPtr.Zero)
            {
                log.Error(String.Format("Couldn't create memory DC for 0X{0}", windowDC.ToString("X")));
                WinAPIs.ReleaseDC(windowHandle, windowDC);
                return image;
            }
            log.Debug(String.Format("Created Compatible DC 0X{0} from 0X{1}", memoryDC.ToString("X"), windowDC.ToString("X")));
            //Create a WinAPIs.Bitmap, and save the DC in it
            IntPtr bitmapHandle = WinAPIs.CreateCompatibleBitmap(windowDC, rectWidth, rectHeight);
            if (bitmapHandle == IntPtr.Zero)
            {
                log.Error(String.Format("Couldn't Create bitmap for DC 0X{0}, width: {1}, height: {2}", windowDC.ToString("X"), rectWidth, rectHeight));
                WinAPIs.DeleteDC(memoryDC);
                WinAPIs.ReleaseDC(windowHandle, windowDC);
                return image;
            }
            log.Debug(String.Format("Created Compatible Bitmap 0X{0} from 0X{1}", bitmapHandle.ToString("X"), windowDC.ToString("X")));
            //Select both the DC and the WinAPIs.Bitmap into the picture
            IntPtr previousObject = WinAPIs.SelectObject(memoryDC, bitmapHandle);
            //Print the window
            if (!WinAPIs.PrintWindow(windowHandle, memoryDC, 0x3))
            {
                log.Error("Failed to print the bitmap");
            }
            else
            {
                log.Debug("Printed the bitmap.");
                // FromHbitmap copies, so bitmapHandle can be deleted below. If printing fails, null is
                // returned and cleanup still runs.
                image = Bitmap.FromHbitmap(bitmapHandle);
            }

            //Clean up!
            WinAPIs.SelectObject(memoryDC, previousObject);
            // windowDC came from GetWindowDC, so it is returned with ReleaseDC instead of being
            // deleted.
            WinAPIs.DeleteDC(memoryDC);
            WinAPIs.DeleteObject(bitmapHandle);
            log.Debug(String.Format("Got image for handle 0X{0}", hWnd.ToString("X")));
            WinAPIs.ReleaseDC(windowHandle, windowDC);
            return image;
        }
    }
}
