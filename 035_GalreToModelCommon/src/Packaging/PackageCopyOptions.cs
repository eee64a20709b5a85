using System;
using System.ComponentModel;

namespace GalreTo.Model.Common.Packaging
{
	[Flags]
	[System.ComponentModel.Editor(typeof(Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public enum PackageCopyOptions
	{
		None = 0x0000,

		Overwrite = 0x0001,

		[Description("Include Resources")]
		IncludeResources = 0x0002,

		[Description("Add Resources Imports")]
		AddResourcesImports = 0x0004,

		[Description("Include References")]
		IncludeReferences = 0x0008,

		[Description("Make Writable")]
		MakeWritable = 0x0010,

		/// <summary>
		/// Default has all five bits set, which is 0x001F. DefaultNoOverwrite is the same without
		/// Overwrite, which is 0x001E.
		/// </summary>
		Default = Overwrite | IncludeResources | IncludeReferences | AddResourcesImports | MakeWritable,

		[Description("Default w/o Overwrite")]
		DefaultNoOverwrite = IncludeResources | IncludeReferences | AddResourcesImports | MakeWritable
	}
}
