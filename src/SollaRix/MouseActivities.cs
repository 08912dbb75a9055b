/*
 * Turns pen samples into synthetic mouse input: each call scales the pen's desktop position to
 * absolute mouse coordinates and sends one move event, adding a primary-button press or release
 * when pressure crosses the threshold. The shared last-event state makes the press go out only on
 * the first sample above the threshold and the release only on the first sample after one.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SollaRix
{
	[ComVisible(false)]
	public static class MouseActivities
	{
		const uint MouseDownEvent = 2u;
		const uint NoAction = 0u;

		static int _pressureThreshold;
        static uint _lastEvent;

		public static int PressureThreshold
		{
			get 
			{ 
                return _pressureThreshold; 
            }

            set 
            { 
                _pressureThreshold = value; 
            }
		}

        public static bool MoveMouseCursor(PenData penData)
		{
            bool success = true;
            // Scales to the 0–65536 absolute range, e.g. desktopX 960 on a 1920-wide display gives
            // 960*65536/1920 = 32768, mid-screen.
            int x = (penData.desktopX * 65536) / GemViewDisplay.PrimaryDisplayWidth;
            int y = (penData.desktopY * 65536) / GemViewDisplay.PrimaryDisplayHeight;

            uint mouseEvent = WinAPIs.MOUSEEVENTF_MOVE | WinAPIs.MOUSEEVENTF_ABSOLUTE;

			// Pressure equal to the threshold counts as released.
			if(penData.pressure > _pressureThreshold)
			{
                if(_lastEvent != MouseDownEvent)
                {
                    // With swapped buttons the primary button is the right one.
                    if (SystemInformation.MouseButtonsSwapped)
                    {
                        mouseEvent |= WinAPIs.MOUSEEVENTF_RIGHTDOWN;
                    }
                    else
                    {
                        mouseEvent |= WinAPIs.MOUSEEVENTF_LEFTDOWN;
                    }
                }

                _lastEvent = MouseDownEvent;
			}
			else 
			{
                if (_lastEvent == MouseDownEvent)
                {
                    if (SystemInformation.MouseButtonsSwapped)
                    {
                        mouseEvent |= WinAPIs.MOUSEEVENTF_RIGHTUP;
                    }
                    else
                    {
                        mouseEvent |= WinAPIs.MOUSEEVENTF_LEFTUP;
                    }
                }

                _lastEvent = NoAction;
			}

            try
            {
                WinAPIs.mouse_event(mouseEvent, x, y, 0, UIntPtr.Zero);
            }
            catch(Exception)
            {
                // The button state was already updated above, so a failed send is not retried as a
                // new press or release.
                success = false;
            }

            return success;
		}
	}
}
