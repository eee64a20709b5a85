/*
 * Declares console event kinds and console character attributes. CtrlC to CtrlClose are 0 to 2,
 * CtrlLogoff is set to 5 so CtrlShutdown follows as 6, and each White value combines the blue,
 * green and red bits.
 */
using System;

namespace GalreTo.Model.Common
{
	public enum ConsoleEventType
	{
		CtrlC,

		CtrlBreak,

		CtrlClose,

		CtrlLogoff = 5,

		CtrlShutdown
	}

	[Flags]
	[System.ComponentModel.Editor(typeof(Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public enum ConsoleCharacterAttributes
	{
		ForegroundBlue = 0x0001,

		ForegroundGreen = 0x0002,

		ForegroundRed = 0x0004,

		ForegroundIntensity = 0x0008,

		BackgroundBlue = 0x0010,

		BackgroundGreen = 0x0020,

		BackgroundRed = 0x0040,

		BackgroundIntensity = 0x0080,

		ForegroundWhite = (ForegroundBlue | ForegroundGreen | ForegroundRed),

		BackgroundWhite = (BackgroundBlue | BackgroundGreen | BackgroundRed),
	}
}
