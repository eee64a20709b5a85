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
		/// The root model part keeps its path relative to the package (the copy keeps every part's relative path).
		/// </summary>
		[Description("Keep Root")]
		KeepRoot = 0x0020,

		/// <summary>
		/// The other parts keep their path relative to the package (the copy keeps every part's relative path).
		/// </summary>
		[Description("Keep Relative Path")]
		KeepRelativePath = 0x0040,

		/// <summary>
		/// Without Overwrite, an existing target is replaced only by a newer source, and is otherwise left as it is.
		/// </summary>
		[Description("Copy Only If Newer")]
		CopyOnlyIfNewer = 0x0080,

		/// <summary>
		/// The copy expands a project template. Only the caller knows the parameter values (target project), so its copied callback applies them to each copied file.
		/// </summary>
		[Description("Apply Project Template Parameters")]
		ApplyProjectTemplateParameters = 0x0100,

		/// <summary>
		/// The copy expands an item template. Only the caller knows the parameter values (item name), so its copied callback applies them to each copied file.
		/// </summary>
		[Description("Apply Item Template Parameters")]
		ApplyItemTemplateParameters = 0x0200,

		/// <summary>
		/// Default has all five bits set, which is 0x001F. DefaultNoOverwrite is the same without
		/// Overwrite, which is 0x001E.
		/// </summary>
		Default = Overwrite | IncludeResources | IncludeReferences | AddResourcesImports | MakeWritable,

		[Description("Default w/o Overwrite")]
		DefaultNoOverwrite = IncludeResources | IncludeReferences | AddResourcesImports | MakeWritable
	}
}
