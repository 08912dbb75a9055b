using System;

namespace SollaRix
{
	namespace Components
	{
		namespace Tablet
		{
			//! \brief State type for buttons on tablet
			[Flags]
			public enum ButtonState  
			{
				//! \brief Unknown State
				Unknown = 0,
				//! \brief No Buttons active
				NoButton = (1 << 0),
				//! \brief Side Switch Button
				SideSwitch = (1 << 1),
				//! \brief Right Side Button
				RightButton = (1 << 2),
				//! \brief Left Side Button
				LeftButton = (1 << 3),
				//! \brief Tip Button
				TipButton = (1 << 4),
				//! \brief Up Button
				UpButton = (1 << 5),
				//! \brief Down Button
				DownButton = (1 << 6),
                //! \brief Eraser Button
                EraseButton = (1 << 7)
            }
		}
	}
}
