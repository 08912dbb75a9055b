/*
 * Holds one pen sample (raw digitizer coordinates, pressure, button flags, timestamp and desktop
 * position) and builds a one-line text form of it.
 */
using System;
using System.Runtime.CompilerServices;
using SollaRix.Components.Tablet;

[assembly: CLSCompliant(true)]
namespace SollaRix
{
   //! \brief  Defines the universal object containing pen data after processed from the unique
   //! hardware specific event deltas.
   [Serializable()]
   [System.Runtime.InteropServices.ComVisible(false)]
   public struct PenData
   {
      public int rawX;
      public int rawY;
      public int pressure;
      public Components.Tablet.ButtonState button;
      public int timeStamp;
      public int desktopX;
      public int desktopY;

	  /// <summary>
	  /// Sets timestamp and desktop position to zero and the button to NoButton rather than
	  /// Unknown, so a sample built from position and pressure reads as having no button pressed.
	  /// </summary>
	  public PenData(int x, int y, int p)
	  {
		this.rawX = x;
		this.rawY = y;
		this.pressure = p;
		this.button = Components.Tablet.ButtonState.NoButton;
		this.timeStamp = 0;
		this.desktopX = 0;
		this.desktopY = 0;
	  }

	  public PenData(int x, int y, int p, int t, int dX, int dY, Components.Tablet.ButtonState b)
      {
         this.rawX = x;
         this.rawY = y;
         this.pressure = p;
         this.timeStamp = t;
         this.desktopX = dX;
         this.desktopY = dY;
		 this.button = b;
      }

      /// <summary>
      /// Combined button flags print as a comma-separated list, for example "SideSwitch,
      /// TipButton".
      /// </summary>
      override public string ToString()
      {
         return "X: " + rawX.ToString() + 
            "; Y: " + rawY.ToString() + 
            "; p: " + pressure.ToString() + 
            "; t: " + timeStamp.ToString() + 
            "; dX: " + desktopX.ToString() + 
            "; dY: " + desktopY.ToString() + 
            "; b: " + button.ToString();
      }
   }
}
