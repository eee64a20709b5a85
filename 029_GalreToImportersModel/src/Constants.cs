using System.Xml;
using GalreTo.Importers.Model.EntityFramework;

namespace GalreTo.Importers.Model
{
	/// <summary>
	/// Holds the namespace URIs and prefixes for the importer and for the Entity Framework edmx,
	/// edm, ssdl and mapping schemas in versions 1.0, 2.0 and 3.0. It also holds one ready-built
	/// namespace manager per version. The private constructor prevents instances, so all access
	/// goes through static members.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// The CodeFluent Entity Framework importer namespace URI.
		/// </summary>
		public const string EntityFrameworkImporterNamespaceUri = "http://www.sytara.com/codefluent/importers.ef/2010/1";
		/// <summary>
		/// The CodeFluent Entity Framework importer namespace prefix.
		/// </summary>
		public const string EntityFrameworkImporterNamespacePrefix = "cfefi";

		#region EDMX

		/// <summary>
		/// The namespace URI of Entity Framework edmx version 3.0.
		/// </summary>
		public const string Edmx3_0NamespaceUri = "http://schemas.microsoft.com/ado/2009/11/edmx";
		/// <summary>
		/// The namespace URI of Entity Framework edmx version 2.0.
		/// </summary>
		public const string Edmx2_0NamespaceUri = "http://schemas.microsoft.com/ado/2008/10/edmx";
		/// <summary>
		/// The namespace URI of Entity Framework edmx version 1.0.
		/// </summary>
		public const string Edmx1_0NamespaceUri = "http://schemas.microsoft.com/ado/2007/06/edmx";
		/// <summary>
		/// The namespace prefix of Entity Framework edmx.
		/// </summary>
		public const string EdmxNamespacePrefix = "edmx";

		#endregion

		#region EDM

		/// <summary>
		/// The namespace URI of Entity Framework edm version 3.0.
		/// </summary>
		public const string Edm3_0NamespaceUri = "http://schemas.microsoft.com/ado/2009/11/edm";
		/// <summary>
		/// The namespace URI of Entity Framework edm version 2.0.
		/// </summary>
		public const string Edm2_0NamespaceUri = "http://schemas.microsoft.com/ado/2008/09/edm";
		/// <summary>
		/// The namespace URI of Entity Framework edm version 1.0.
		/// </summary>
		public const string Edm1_0NamespaceUri = "http://schemas.microsoft.com/ado/2006/04/edm";
		/// <summary>
		/// The namespace prefix of Entity Framework edm.
		/// </summary>
		public const string EdmNamespacePrefix = "edm";

		#endregion

		#region SSDL

		/// <summary>
		/// The namespace URI of Entity Framework ssdl version 3.0.
		/// </summary>
		public const string Ssdl3_0NamespaceUri = "http://schemas.microsoft.com/ado/2009/11/edm/ssdl";
		/// <summary>
		/// The namespace URI of Entity Framework ssdl version 2.0.
		/// </summary>
		public const string Ssdl2_0NamespaceUri = "http://schemas.microsoft.com/ado/2009/02/edm/ssdl";
		/// <summary>
		/// The namespace URI of Entity Framework ssdl version 1.0.
		/// </summary>
		public const string Ssdl1_0NamespaceUri = "http://schemas.microsoft.com/ado/2006/04/edm/ssdl";
		/// <summary>
		/// The namespace prefix of Entity Framework ssdl.
		/// </summary>
		public const string SsdlNamespacePrefix = "ssdl";

		#endregion

		#region MAPPINGS

		/// <summary>
		/// The namespace URI of Entity Framework mappings version 3.0.
		/// </summary>
		public const string Mappings3_0NamespaceUri = "http://schemas.microsoft.com/ado/2009/11/mapping/cs";
		/// <summary>
		/// The namespace URI of Entity Framework mappings version 2.0.
		/// </summary>
		public const string Mappings2_0NamespaceUri = "http://schemas.microsoft.com/ado/2008/09/mapping/cs";
		/// <summary>
		/// The namespace URI of Entity Framework mappings version 1.0.
		/// </summary>
		public const string Mappings1_0NamespaceUri = "urn:schemas-microsoft-com:windows:storage:mapping:CS";
		/// <summary>
		/// The namespace prefix of Entity Framework mappings.
		/// </summary>
		public const string MappingsNamespacePrefix = "map";

		#endregion

		#region MANAGERS

		/// <summary>
		/// Defines a namespace manager for Entity Framework v3.0.
		/// </summary>
		public static XmlNamespaceManager EdmxNamespaceManager3_0 { get; private set; }
		
		/// <summary>
		/// Defines a namespace manager for Entity Framework v2.0.
		/// </summary>
		public static XmlNamespaceManager EdmxNamespaceManager2_0 { get; private set; }
		
		/// <summary>
		/// Defines a namespace manager for Entity Framework v1.0.
		/// </summary>
		public static XmlNamespaceManager EdmxNamespaceManager1_0 { get; private set; }
		#endregion

		#region contructors

		/// <summary>
		/// Builds each manager once, when the type is first used. Every version binds the same four
		/// prefixes (edmx, edm, ssdl, map), so one XPath query can run against any version by
		/// swapping only the manager. Each manager gets its own NameTable. The managers are shared
		/// static instances, so callers must not add or remove namespaces on them; doing so would
		/// change lookups for every later import.
		/// </summary>
		static Constants()
		{
            XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
			manager.AddNamespace(EdmxNamespacePrefix, Edmx3_0NamespaceUri);
			manager.AddNamespace(EdmNamespacePrefix, Edm3_0NamespaceUri);
			manager.AddNamespace(SsdlNamespacePrefix, Ssdl3_0NamespaceUri);
			manager.AddNamespace(MappingsNamespacePrefix, Mappings3_0NamespaceUri);
			EdmxNamespaceManager3_0 = manager;

			// The variable is reassigned rather than reused. The 3.0 instance is already stored,
			// and mutating it would corrupt that mapping.
			manager = new XmlNamespaceManager(new NameTable());
			manager.AddNamespace(EdmxNamespacePrefix, Edmx2_0NamespaceUri);
			manager.AddNamespace(EdmNamespacePrefix, Edm2_0NamespaceUri);
			manager.AddNamespace(SsdlNamespacePrefix, Ssdl2_0NamespaceUri);
			manager.AddNamespace(MappingsNamespacePrefix, Mappings2_0NamespaceUri);
			EdmxNamespaceManager2_0 = manager;

			manager = new XmlNamespaceManager(new NameTable());
			manager.AddNamespace(EdmxNamespacePrefix, Edmx1_0NamespaceUri);
			manager.AddNamespace(EdmNamespacePrefix, Edm1_0NamespaceUri);
			manager.AddNamespace(SsdlNamespacePrefix, Ssdl1_0NamespaceUri);
			manager.AddNamespace(MappingsNamespacePrefix, Mappings1_0NamespaceUri);
			EdmxNamespaceManager1_0 = manager;
		}

		private Constants()
		{
		}

		#endregion

		/// <summary>
		/// Returns the conceptual model (edm) namespace URI for the given version. Any value other
		/// than Version1_0 or Version2_0 falls through to 3.0, including unknown or future enum
		/// values.
		/// </summary>
		public static string EdmNamespaceUri(EntityFrameworkVersion version)
		{
			switch (version)
			{
                case EntityFrameworkVersion.Version1_0:
                    return Constants.Edm1_0NamespaceUri;
                case EntityFrameworkVersion.Version2_0:
                    return Constants.Edm2_0NamespaceUri;
                // The default branch deliberately covers 3.0, so 3.0 needs no explicit case. A new
                // version added to the enum would silently map here.
                default:
                    return Constants.Edm3_0NamespaceUri;
			}
		}

		/// <summary>
		/// Picks the prebuilt namespace manager whose prefixes resolve to the given version's URIs.
		/// The fallback matches EdmNamespaceUri: anything not 1.0 or 2.0 gets the 3.0 manager. The
		/// returned instance is shared, not a copy.
		/// </summary>
		public static XmlNamespaceManager EdmxNamespaceManager(EntityFrameworkVersion version)
		{
			switch (version)
			{
                case EntityFrameworkVersion.Version1_0:
                    return Constants.EdmxNamespaceManager1_0;
                case EntityFrameworkVersion.Version2_0:
                    return Constants.EdmxNamespaceManager2_0;
                default:
                    return Constants.EdmxNamespaceManager3_0;
			}
		}
	}
}
