/*
 * Flags passed when a template is loaded, as TemplateRun passes them to Template.Load. They choose
 * content formats (XML, RTF, PDF, ASP.NET, Razor) and cache refresh, they combine bitwise, and
 * designers edit them through EnumEditor.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Common.Templating
{
	[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	[Flags]
	public enum TemplateOptions
	{
		None = 0,

		Xml = 0x01,

		RefreshCache = 0x02,

		XmlAuto = 0x04,

        Rtf = 0x0008,

        RtfAuto = 0x0010,
        
		Pdf = 0x020,

		PdfAuto = 0x0040,

		AspNet = 0x00001000,

		AspNetParser = 0x00002000,

		Razor = 0x00004000,

		RazorAuto = 0x00008000,

		Undefined = 0x40000000,

		// Other options the model and producers pass; the engine reads none of them.
		Debug = 0x00010000,

		Fix = 0x00020000,

		Order = 0x00040000,

		Line = 0x00080000,

		Directives = 0x00100000,

		Silent = 0x00200000,

		/// <summary>
		/// Default is 0x8000 | 0x04 | 0x40 | 0x10 = 0x8054, the four Auto flags, and TemplateRun's
		/// constructor starts from it.
		/// </summary>
		Default = RazorAuto | XmlAuto | PdfAuto | RtfAuto
	}
}
