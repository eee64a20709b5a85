using System.Xml;

namespace GalreTo.Model.Common
{
	/// <summary>
	/// Provides CodeFluent specific constants.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// The CodeFluent default namespace URI.
		/// </summary>
		public const string CodeFluentNamespaceUri = "http://www.sytara.com/codefluent/2005/1";
		
		/// <summary>
		/// The CodeFluent default namespace prefix.
		/// </summary>
		public const string CodeFluentNamespacePrefix = "cf";
		
		/// <summary>
		/// The CodeFluent URI scheme name.
		/// </summary>
		public const string CodeFluentUriScheme = "cf://";
		
		/// <summary>
		/// The MsBuild namespace URI.
		/// </summary>
		public const string MsBuildNamespaceUri = "http://schemas.microsoft.com/developer/msbuild/2003";
		
		/// <summary>
		/// The MsBuild namespace prefix.
		/// </summary>
		public const string MsBuildNamespacePrefix = "msb";
		
		/// <summary>
		/// The CodeFluent application name.
		/// </summary>
		public const string ApplicationName = "CodeFluent Entities";
		
		private static readonly XmlNamespaceManager _msbNsmgr;
		private static readonly XmlNamespaceManager _nsmgr;

		/// <summary>
		/// Private so the class serves only as a holder of constants and is never instantiated.
		/// </summary>
		private Constants()
		{
		}

		/// <summary>
		/// Both managers are built once and shared by every caller. Adding a namespace to either
		/// one changes it for the whole process.
		/// </summary>
		static Constants()
		{
			// Separate NameTables keep the two managers independent. The tool prefix never
			// resolves in the MsBuild manager, and the reverse is also true.
			_nsmgr = new XmlNamespaceManager(new NameTable());
			_nsmgr.AddNamespace(CodeFluentNamespacePrefix, CodeFluentNamespaceUri);

			_msbNsmgr = new XmlNamespaceManager(new NameTable());
			_msbNsmgr.AddNamespace(MsBuildNamespacePrefix, MsBuildNamespaceUri);
		}

		/// <summary>
		/// Returs a <see cref="XmlNamespaceManager"/> with the MsBuild namespace prefix and URI declaration.
		/// </summary>
		/// <value>
		/// The MsBuild <see cref="XmlNamespaceManager"/>.
		/// </value>
		public static XmlNamespaceManager MsBuildNamespaceManager
		{
			get { return _msbNsmgr; }
		}

		/// <summary>
		/// Returns a <see cref="XmlNamespaceManager"/> with the CodeFluent namespace prefix and URI declaration.
		/// </summary>
		/// <value>
		/// The CodeFluent <see cref="XmlNamespaceManager"/>.
		/// </value>
		public static XmlNamespaceManager CodeFluentNamespaceManager
		{
			get { return _nsmgr; }
		}
	}
}
