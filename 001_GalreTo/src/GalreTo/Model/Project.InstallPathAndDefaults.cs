#region Imports

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using System.Collections.ObjectModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using GalreTo.Model.Common;
using System.Text;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using System.Reflection;
using System.ComponentModel.Design;

using LicenseHandler = SytaRa.License.Handler;
#endregion

namespace GalreTo.Model
{
	public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode, IServiceProvider
	{
		#region Properties

		#region CodeFluent

		/// <summary>
		/// Looks up an installed component path through MsiGetComponentPath and returns the folder two
		/// levels above the found file, combined with path. It returns null when no lookup fills
		/// the buffer or when any step throws, because every exception is swallowed.
		/// </summary>
		private static string GetLocalCodeFluentInstallationPath(bool is64bit, string path)
		{
			string result = null;

			try
			{
				int msiGetComponentPath = LicenseHandler.GetValue<int>(981, Assembly.GetExecutingAssembly());
				// The buffer is created with twice the initial size value. That same value is then
				// passed by ref to every lookup, so each call can update it.
				StringBuilder sb = new StringBuilder(msiGetComponentPath * 2);

				// managed
				int f = IsRunningInVisualStudio() ? 1 : 0;

				// The first pass uses the flag that matches the host: 1 inside Visual Studio, 0
				// otherwise. Only the second id differs between the three tries.
				MsiGetComponentPath(
					GetComponentId(0, 0, f, is64bit),
					GetComponentId(2, LicenseHandler.GetValue<int>(458, Assembly.GetExecutingAssembly()), f, is64bit),
					sb,
					ref msiGetComponentPath);

				// Each fallback runs only while the buffer is still empty, so the first successful
				// lookup wins and later ids are never queried.
				if (sb.Length == 0)
				{
					MsiGetComponentPath(
						GetComponentId(0, 0, f, is64bit),
						GetComponentId(2, LicenseHandler.GetValue<int>(495, Assembly.GetExecutingAssembly()), f, is64bit),
						sb,
						ref msiGetComponentPath);

					if (sb.Length == 0)
					{
						MsiGetComponentPath(
							GetComponentId(0, 0, f, is64bit),
							GetComponentId(2, LicenseHandler.GetValue<int>(1743, Assembly.GetExecutingAssembly()), f, is64bit),
							sb,
							ref msiGetComponentPath);
					}
				}

				// The second pass repeats the same three ids with the flag inverted. It runs only
				// when the whole first pass found nothing.
				if (sb.Length == 0)
				{
					// native
					f = (f == 1) ? 0 : 1;

					MsiGetComponentPath(
						GetComponentId(0, 0, f, is64bit),
						GetComponentId(2, LicenseHandler.GetValue<int>(458, Assembly.GetExecutingAssembly()), f, is64bit),
						sb,
						ref msiGetComponentPath);

					if (sb.Length == 0)
					{
						MsiGetComponentPath(
							GetComponentId(0, 0, f, is64bit),
							GetComponentId(2, LicenseHandler.GetValue<int>(495, Assembly.GetExecutingAssembly()), f, is64bit),
							sb,
							ref msiGetComponentPath);

						if (sb.Length == 0)
						{
							MsiGetComponentPath(
								GetComponentId(0, 0, f, is64bit),
								GetComponentId(2, LicenseHandler.GetValue<int>(1743, Assembly.GetExecutingAssembly()), f, is64bit),
								sb,
								ref msiGetComponentPath);
						}
					}
				}

				if (sb.Length > 0)
				{
					// Calling GetDirectoryName twice drops the file name and then one folder. For
					// example, C:\A\B\file.dll gives C:\A. For a root path the result is null, and
					// then path is not appended.
					result = Path.GetDirectoryName(Path.GetDirectoryName(sb.ToString()));

					if (result != null)
					{
						result = Path.Combine(result, path);
					}
				}
			}
			catch
			{
			}

			// This is null unless a lookup succeeded and the grandparent folder exists as a path
			// string. The folder itself is not checked here.
			return result;
		}

		/// <summary>
		/// Gets the CodeFluent installation path.
		/// </summary>
		/// <value>The CodeFluent installation path or null if CodeFluent is not installed.</value>
		[Category("Production")]
		public static string CodeFluentInstallationPath
		{
			get
			{
				string path;

				// Inside Visual Studio the 32-bit lookup with the path from key 2044 is tried
				// first. It is accepted only if that directory exists on disk.
				if (IsRunningInVisualStudio())
				{
					path = GetLocalCodeFluentInstallationPath(false, LicenseHandler.GetValue<string>(2044, Assembly.GetExecutingAssembly()));

					if (Directory.Exists(path))
					{
						return path;
					}
				}

				// This lookup uses the bitness of the current process. It is the first real
				// attempt outside Visual Studio.
				path = GetLocalCodeFluentInstallationPath(GalreToContext.Is64BitsProcess, LicenseHandler.GetValue<string>(1116, Assembly.GetExecutingAssembly()));

				if (Directory.Exists(path))
				{
					return path;
				}

				// The last attempt is the 32-bit lookup again. Outside Visual Studio it is reached
				// only after the process-bitness attempt failed. Inside Visual Studio it repeats
				// the first check.
				path = GetLocalCodeFluentInstallationPath(false, LicenseHandler.GetValue<string>(2044, Assembly.GetExecutingAssembly()));

				if (Directory.Exists(path))
				{
					return path;
				}

				// Null means none of the candidate directories exist.
				return null;
			}
		}

		/// <summary>
		/// Builds a component id string from the flag, the bitness, index, kind and the executing
		/// assembly's informational version. The order of parts matters, because the pieces are
		/// simply concatenated with no separator beyond those stored in parts.
		/// </summary>
		private static string GetComponentId(int kind, int index, int flag, bool is64bit)
		{
			// The flag is formatted with a format string taken from the handler, so its width
			// depends on that value.
			string text = flag.ToString(LicenseHandler.GetValue<string>(1158, Assembly.GetExecutingAssembly()));

			if (is64bit)
			{
				text += LicenseHandler.GetValue<string>(1012, Assembly.GetExecutingAssembly());
			}
			else
			{
				text += LicenseHandler.GetValue<string>(2008, Assembly.GetExecutingAssembly());
			}

			// assembly version
			var v = new Version(AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly()));

			// build number padded with zeros
			string sBuild = v.Build.ToString();

			// Left-pads the build number until it has at least 6 characters. For example, build
			// 123 becomes 6 characters with three pad strings in front. A build with 6 or more
			// digits is left unchanged.
			while (sBuild.Length < 6)
			{
				sBuild = LicenseHandler.GetValue<string>(273, Assembly.GetExecutingAssembly()) + sBuild;
			}

			// The array length comes from the handler. It must be large enough for indexes 0 to 8
			// and for the two indexes read from the handler below, or an IndexOutOfRangeException
			// occurs.
			string[] parts = new string[LicenseHandler.GetValue<int>(1318, Assembly.GetExecutingAssembly())];
			parts[0] = LicenseHandler.GetValue<string>(3104, Assembly.GetExecutingAssembly());
			parts[1] = text;
			parts[2] = LicenseHandler.GetValue<string>(235, Assembly.GetExecutingAssembly());
			parts[3] = index.ToString(LicenseHandler.GetValue<string>(831, Assembly.GetExecutingAssembly()));
			parts[4] = LicenseHandler.GetValue<string>(235, Assembly.GetExecutingAssembly());
			parts[5] = kind.ToString(LicenseHandler.GetValue<string>(831, Assembly.GetExecutingAssembly()));
			parts[6] = LicenseHandler.GetValue<string>(235, Assembly.GetExecutingAssembly());
			parts[7] = v.Revision.ToString(LicenseHandler.GetValue<string>(831, Assembly.GetExecutingAssembly()));
			parts[8] = LicenseHandler.GetValue<string>(235, Assembly.GetExecutingAssembly());
			// The positions of the padded build and the final part come from the handler rather
			// than being fixed. Unset slots are null, and string.Concat treats them as empty.
			parts[LicenseHandler.GetValue<int>(749, Assembly.GetExecutingAssembly())] = sBuild;
			parts[LicenseHandler.GetValue<int>(2626, Assembly.GetExecutingAssembly())] = LicenseHandler.GetValue<string>(2159, Assembly.GetExecutingAssembly());

			// The id is just the parts joined in array order.
			string u = string.Concat(parts);

			return u;
		}

		/// <summary>
		/// Gets or sets the default type name for properties.
		/// </summary>
		/// <remarks>
		/// This property specifies the default type name for properties. The default value is "<code>string</code>"
		/// </remarks>
		/// <see cref="DefaultDefaultPropertyTypeName"/>
		[Category("Model")]
		[Description("Defines the default type name for properties.")]
		[DisplayName("Default Property Type Name")]
		[ModelValue(DefaultDefaultPropertyTypeName)]
		[ModelLevel(ModelLevel.Advanced)]
		public string DefaultPropertyTypeName
		{
			get
			{
				// A missing attribute yields DefaultDefaultPropertyTypeName, which is also the
				// declared model value.
				return XmlUtilities.GetAttribute(this.Element, "defaultPropertyTypeName", DefaultDefaultPropertyTypeName);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPropertyTypeName", value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether properties are nullable by default.
		/// </summary>
		/// <value><c>true</c> if properties are nullable by default; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// This property specifies whether properties are nullable by default. The default value is True. This means that, unless indicated otherwise, all properties are set to the default value and will be allowed to be empty. 
		/// </remarks>
		[Category("Persistence")]
		[Description("Determines if properties are nullable by default.")]
		[DisplayName("Default Property Nullable")]
		[ModelValue(true)]
		[ModelLevel(ModelLevel.Advanced)]
		public bool DefaultPropertyIsNullable
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPropertyNullable", true);
			}

			set
			{
				// Booleans are stored lowercase ("true"/"false") so the attribute text follows XML
				// boolean spelling.
				XmlUtilities.SetAttribute(this.Element, "defaultPropertyNullable", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets the default type name by for key properties.
		/// </summary>
		/// <value>The default key property type name.</value>
		/// <remarks>
		/// This property specifies the default type name for key properties. If a <see cref="KeyProperty"/> has no specific <see cref="Property.TypeName"/>, all the XML schemas will have a default guid type. This makes it possible to uniquely identify records and objects in most situations. The default value is <c>guid</c>.
		/// </remarks>
		/// <example>
		/// <code escaped="true">
		/// &lt;?xml version="1.0" encoding="utf-8" ?&gt;
		/// &lt;model language="CSharp" defaultNamespace="MyCompany.MyPackage"&gt;
		/// 	&lt;entity name="Customer"&gt;
		/// 		&lt;keyProperty name="CustomerId" /&gt;
		/// 	&lt;/entity&gt;
		/// &lt;/model&gt;
		/// </code>
		/// The keyproperty "customerid" will be of type <c>Guid</c>.
		/// </example>
		/// <seealso cref="DefaultDefaultPropertyTypeName"/>
		/// <seealso cref="DefaultPropertyTypeName"/>
		/// <seealso cref="KeyProperty"/>
		[Category("Model")]
		[Description("Defines the default type name for key properties.")]
		[DisplayName("Default Key Property Type Name")]
		[ModelValue(DefaultDefaultKeyPropertyTypeName)]
		[ModelLevel(ModelLevel.Easy)]
		[Editor(typeof(SimpleKeyTypeNameEditor), typeof(UITypeEditor))]
		public string DefaultKeyPropertyTypeName
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultKeyPropertyTypeName", DefaultDefaultKeyPropertyTypeName);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultKeyPropertyTypeName", value);
			}
		}

		/// <summary>
		/// Gets or sets the default type of collection.
		/// </summary>
		/// <value>The default <see cref="SetType"/> value. The default value is <c>SetType.ListCollection</c>.</value>
		[Category("Model")]
		[Description("Defines the default type of collection.")]
		[DisplayName("Default Collection Type")]
		[ModelValue(SetType.ListCollection)]
		[ModelLevel(ModelLevel.Advanced)]
		public SetType DefaultSetType
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultSetType", SetType.ListCollection);
			}

			set
			{
				// Enum values are stored by name, so renaming an enum member breaks reading
				// existing models.
				XmlUtilities.SetAttribute(this.Element, "defaultSetType", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets how entities are tracked by default.
		/// </summary>
		/// <value>The default <see cref="EntityTrackingModes"/> value. The default value is <c>EntityTrackingModes.Default</c>.</value>
		[Category("Model")]
		[Description("Defines how entities are tracked by default.")]
		[DisplayName("Default Entity Tracking Modes")]
		[ModelValue(EntityTrackingModes.Default)]
		[ModelLevel(ModelLevel.Easy)]
		public EntityTrackingModes DefaultEntityTrackingModes
		{
			get
			{
				// The legacy attribute takes precedence. The setter writes only
				// defaultEntityTrackingModes, so as long as the legacy attribute exists in the
				// element, the getter returns its value instead of the stored one.
				string legacyValue = XmlUtilities.GetAttribute<string>(this.Element, LicenseHandler.GetValue<string>(1272, Assembly.GetExecutingAssembly()), null);

				if (legacyValue != null)
				{
					// A legacy value that cannot be converted falls back to the same default mode
					// used when neither attribute is present.
					return ConvertUtilities.ToEnum<EntityTrackingModes>(legacyValue, (EntityTrackingModes)LicenseHandler.GetValue<int>(1200, Assembly.GetExecutingAssembly()));
				}

				return XmlUtilities.GetAttribute<EntityTrackingModes>(this.Element, LicenseHandler.GetValue<string>(2504, Assembly.GetExecutingAssembly()), (EntityTrackingModes)LicenseHandler.GetValue<int>(1200, Assembly.GetExecutingAssembly()));
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultEntityTrackingModes", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets how views are tracked by default.
		/// </summary>
		/// <value>The default <see cref="EntityTrackingModes"/> value. The default value is <c>EntityTrackingModes.Same</c>.</value>
		[Category("Model")]
		[Description("Determines how views are tracked by default.")]
		[DisplayName("Default View Tracking Modes")]
		[ModelValue(EntityTrackingModes.Same)]
		[ModelLevel(ModelLevel.Advanced)]
		public EntityTrackingModes DefaultViewTrackingModes
		{
			get
			{
				return XmlUtilities.GetAttribute<EntityTrackingModes>(this.Element, "defaultViewTrackingModes", EntityTrackingModes.Same);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultViewTrackingModes", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether properties are model nullable.
		/// </summary>
		/// <value><c>true</c> if properties are automatically model nullable, by default; otherwise, <c>false</c>.</value>
		[Category("Model")]
		[DisplayName("Auto Model Nullable Properties")]
		[ModelValue(false)]
		[ModelLevel(ModelLevel.Advanced)]
		[Description("Determines if properties are automatically model nullable, by default.")]
		public bool AutoModelNullableProperties
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "autoModelNullableProperties", false);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "autoModelNullableProperties", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets how properties are tracked by default.
		/// </summary>
		/// <value>The default <see cref="PropertyTrackingModes"/> value. The default value is <c>PropertyTrackingModes.Default</c>.</value>
		[Category("Model")]
		[Description("Defines how properties are tracked by default.")]
		[DisplayName("Default Property Tracking Modes")]
		[ModelValue(PropertyTrackingModes.Default)]
		[ModelLevel(ModelLevel.Advanced)]
		public PropertyTrackingModes DefaultPropertyTrackingModes
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPropertyTrackingModes", PropertyTrackingModes.Default);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPropertyTrackingModes", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the default page size.
		/// </summary>
		/// <value>The default count of items that paged query will search for. The default value is <value>Int32.MaxValue</value>.</value>
		[Description("Defines the default page size for collection paging operations.")]
		[ModelValue(int.MaxValue)]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Model")]
		[DisplayName("Default Page Size")]
		public int DefaultPageSize
		{
			get
			{
				// The attribute is parsed with the current culture. value.ToString() also formats
				// with the current culture, so a model written under one culture reads back
				// consistently only under a compatible culture.
				return XmlUtilities.GetAttribute(this.Element, "defaultPageSize", int.MaxValue, CultureInfo.CurrentCulture);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPageSize", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether default page size must be applied by default.
		/// </summary>
		/// <value><c>true</c> if page size must be applied by default; otherwise, <c>false</c>.</value>
		[Category("Model")]
		[DisplayName("Apply Default Page Size")]
		[Description("Determines if the default page size must be applied.")]
		[ModelValue(false)]
		[ModelLevel(ModelLevel.Advanced)]
		public bool ApplyDefaultPageSize
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "applyDefaultPageSize", false);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "applyDefaultPageSize", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets the default page count.
		/// </summary>
		/// <value>The default count of pages returned by paged query. The default value is <value>1</value>.</value>
		[Description("Defines the default count for collection paging operations.")]
		[ModelValue(1)]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Model")]
		[DisplayName("Default Page Count")]
		public int DefaultPageCount
		{
			get
			{
				// A missing attribute yields one page. The value is not range-checked.
				return XmlUtilities.GetAttribute(this.Element, "defaultPageCount", 1, CultureInfo.CurrentCulture);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPageCount", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether default page count must be applied by default.
		/// </summary>
		/// <value><c>true</c> if page count must be applied by default; otherwise, <c>false</c>.</value>
		[ModelValue(false)]
		[DisplayName("Apply Default Page Count")]
		[Description("Determines if the default page count must be applied.")]
		[Category("Model")]
		[ModelLevel(ModelLevel.Advanced)]
		public bool ApplyDefaultPageCount
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "applyDefaultPageCount", false);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "applyDefaultPageCount", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets the default page search step.
		/// </summary>
		/// <value>The default step between pages. The default value is <value>10</value>.</value>
		[ModelValue(10)]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Model")]
		[DisplayName("Default Page Search Step")]
		[Description("Defines the default page search step for collection paging operations.")]
		public int DefaultPageSearchStep
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPageSearchStep", 10, CultureInfo.CurrentCulture);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPageSearchStep", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether default page search step must be applied by default.
		/// </summary>
		/// <value><c>true</c> if page search step must be applied by default; otherwise, <c>false</c>.</value>
		[ModelValue(false)]
		[ModelLevel(ModelLevel.Advanced)]
		[DisplayName("Apply Default Page Search Step")]
		[Category("Model")]
		[Description("Determines if the default page search step must be applied.")]
		public bool ApplyDefaultPageSearchStep
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "applyDefaultPageSearchStep", false);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "applyDefaultPageSearchStep", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether default persistence options must be Unicode style or Ansi style.
		/// </summary>
		/// <value><c>true</c> if Unicode is used by default; otherwise, <c>false</c>.</value>
		[ModelValue(true)]
		[Category("Persistence")]
		[DisplayName("Default Persistence Unicode")]
		[ModelLevel(ModelLevel.Easy)]
		[Description("Determines if the inference engine and persistence layers use Unicode or Ansi as the default character size.")]
		public bool DefaultPersistenceUnicode
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceUnicode", true);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceUnicode", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether relations are enforced by default.
		/// </summary>
		/// <value><c>true</c> if relations are enforced by default; otherwise, <c>false</c>.</value>
		[ModelValue(false)]
		[Category("Persistence")]
		[DisplayName("Default Persistence Enforce")]
		[ModelLevel(ModelLevel.Advanced)]
		[Description("Determines if relations are enforced by default.")]
		public bool DefaultPersistenceEnforce
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceEnforce", false);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceEnforce", value.ToString().ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether keys properties become identify keys by default.
		/// </summary>
		/// <value><c>true</c> if property keys are identity by default; otherwise, <c>false</c>.</value>
		[ModelValue(true)]
		[ModelLevel(ModelLevel.Advanced)]
		[Description("Determines if key are identity by default, if possible.")]
		[DisplayName("Default Key Persistence Identity")]
		[Category("Persistence")]
		public bool DefaultKeyPersistenceIdentity
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultKeyPersistenceIdentity", true);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultKeyPersistenceIdentity", value.ToString().ToLowerInvariant());
			}
		}

		[DisplayName("Default Persistence Type Column Name")]
		[Description("Defines the name of the column that will hold an entity type name for entities hierarchy.")]
		[ModelValue("_typeName")]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Persistence")]
		public string DefaultPersistenceTypeColumnName
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTypeColumnName", "_typeName");
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTypeColumnName", value);
			}
		}

		[DisplayName("Default Persistence Type Column Length")]
		[Description("Defines the character length of the column that will hold an entity type name for entities hierarchy.")]
		[ModelValue(ModelConstants.DefaultPersistenceTypeColumnLength)]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Persistence")]
		public int DefaultPersistenceTypeColumnLength
		{
			get
			{
				// A missing attribute yields 256 characters. Other values are returned unchecked,
				// including zero or negative numbers.
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTypeColumnLength", ModelConstants.DefaultPersistenceTypeColumnLength, CultureInfo.CurrentCulture);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTypeColumnLength", value.ToString());
			}
		}

		internal static string GetFormattedCopyName(Project project, string name)
		{
			// When project is null, the built-in format CopyNameFormat is used. The name is inserted
			// through string.Format, so a CopyFormat with unbalanced braces throws FormatException
			// here.
			return string.Format(project != null ? project.CopyFormat : CopyNameFormat, name);
		}

		/// <summary>
		/// Gets or sets the name of the copied concepts.
		/// </summary>
		/// <value>The name of the copied concepts.</value>
		[ModelValue(CopyNameFormat)]
		[ModelLevel(ModelLevel.Advanced)]
		[DisplayName("Copy Format")]
		[Description("Defines the name of copied concepts.")]
		[Category("Persistence")]
		public string CopyFormat
		{
			get
			{
				// Whatever is stored here is used as a composite format string by
				// GetFormattedCopyName.
				return XmlUtilities.GetAttribute(this.Element, "copyFormat", CopyNameFormat);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "copyFormat", value);
			}
		}

		/// <summary>
		/// Gets or sets the character used to separate name parts on persistent procedure names.
		/// </summary>
		/// <value>The character used to separate name parts.</value>
		[ModelValue("_")]
		[Category("Persistence")]
		public char PersistenceProcedureIdentifierSeparatorChar
		{
			get
			{
				// A char is stored as a one-character string.
				return XmlUtilities.GetAttribute(this.Element, "persistenceProcedureIdentifierSeparatorChar", '_');
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceProcedureIdentifierSeparatorChar", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the character used to separate name parts on persistent relations names.
		/// </summary>
		/// <value>The character used to separate name parts.</value>
		[Category("Persistence")]
		[ModelValue("_")]
		public char PersistenceRelationIdentifierSeparatorChar
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "persistenceRelationIdentifierSeparatorChar", '_');
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceRelationIdentifierSeparatorChar", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the character used to separate name parts on persistent table names.
		/// </summary>
		/// <value>The character used to separate name parts.</value>
		[ModelValue("_")]
		[Category("Persistence")]
		public char PersistenceTableIdentifierSeparatorChar
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "persistenceTableIdentifierSeparatorChar", '_');
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceTableIdentifierSeparatorChar", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the generation options.
		/// </summary>
		/// <value>The value that determines how inferred persistent views are created when checking persistent mappings. The default value is <c>CodeFluent.Model.PersistenceViewsOptions.Default</c>.</value>
		[ModelValue(PersistenceViewsOptions.Default)]
		[Description("Defines option for inferred persistent views.")]
		[Category("Persistence")]
		[DisplayName("Persistence Views Options")]
		[ModelLevel(ModelLevel.Advanced)]
		public PersistenceViewsOptions PersistenceViewsOptions
		{
			get
			{
				return XmlUtilities.GetAttribute<PersistenceViewsOptions>(this.Element, "persistenceViewsOptions", PersistenceViewsOptions.Default);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceViewsOptions", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the lenght of the name of persistent objects generated by inference that have a limit of 30 characters.
		/// </summary>
		/// <value>
		/// The value that determines more shorter names can be created if the name exceed this value. The default value is "<code>3</code>".
		/// </value>
		[Category("Persistence")]
		[ModelValue(3)]
		public int PersistenceShortNameLength
		{
			get
			{
				int value = XmlUtilities.GetAttribute(this.Element, "persistenceShortNameLength", 3, CultureInfo.CurrentCulture);

				// The getter never returns less than 3. For example, a stored 1 reads back as 3.
				// The setter still writes the raw value, so the attribute may hold a smaller
				// number than the getter reports.
				if (value < 3)
				{
					return 3;
				}

				return value;
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceShortNameLength", value.ToString());
			}
		}

		/// <summary>
		/// Gets or sets the persistence concurrency error number.
		/// </summary>
		/// <value>The persistence concurrency error number. The default value is <see cref="GalreToConcurrencyException.ConcurrencyErrorNumber"/>.</value>
		[ModelValue(50001)]
		[Category("Persistence")]
		public int PersistenceConcurrencyErrorNumber
		{
			get
			{
				// When the attribute is missing, the default comes from
				// GalreToConcurrencyException.ConcurrencyErrorNumber, not from the ModelValue
				// attribute.
				return XmlUtilities.GetAttribute(this.Element, "persistenceConcurrencyErrorNumber", GalreToConcurrencyException.ConcurrencyErrorNumber, CultureInfo.CurrentCulture);
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "persistenceConcurrencyErrorNumber", value.ToString());
			}
		}

		[ModelLevel(ModelLevel.Advanced)]
		[Description("Defines the name of the row version column by default.")]
		[Category("Persistence")]
		[DisplayName("Default Persistence RowVersion Column Name")]
		[ModelValue("_rowVersion")]
		public string DefaultPersistenceRowVersionColumnName
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceRowVersionColumnName", "_rowVersion");
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceRowVersionColumnName", value);
			}
		}

		[Category("Persistence")]
		[ModelLevel(ModelLevel.Advanced)]
		[DisplayName("Default Persistence TrackLastWriteUser Column Name")]
		[ModelValue("_trackLastWriteUser")]
		[Description("Defines the name of the TrackLastWriteUser column by default.")]
		public string DefaultPersistenceTrackLastWriteUserColumnName
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Element, "defaultPersistenceTrackLastWriteUserColumnName", "_trackLastWriteUser");
			}

			set
			{
				XmlUtilities.SetAttribute(this.Element, "defaultPersistenceTrackLastWriteUserColumnName", value);
			}
		}
		#endregion

		#endregion
	}
}
