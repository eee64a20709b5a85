/*
 * Flags for renaming a package part that combine bitwise, with display text from Description.
 * Default sets all four: Overwrite, MoveFile, FixFileImports and FixImports.
 */
using System;
using System.ComponentModel;

namespace GalreTo.Model.Common.Packaging
{
	[Flags]
	[System.ComponentModel.Editor(typeof(Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public enum PartRenameOptions
	{
		None = 0x0000,

		Overwrite = 0x0001,

		[Description("Move File")]
		MoveFile = 0x0002,

		[Description("Fix File Imports")]
		FixFileImports = 0x0004,

		[Description("Fix Imports")]
		FixImports = 0x0008,

		Default = Overwrite | MoveFile | FixFileImports | FixImports
	}
}
