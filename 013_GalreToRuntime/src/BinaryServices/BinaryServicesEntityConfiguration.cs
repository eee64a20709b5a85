using System;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// GalreTo Runtime configuration (CFRC).
    /// </summary>
    /// <remarks>
    /// <para>You can configure GalreTo Entities Binary Services for a specific entity.</para>
    /// <para>The partial binaryservices element gives you the capability to configure:</para>
    /// <para>- The root XML node to use</para>
    /// <para>- The binary large object type name</para>
    /// <para>For typeName, if you want to migrate files storage from a BinaryServicesEntityConfiguration to another, just override this attribute: add a typeName to binaryServices or entity to replace the file storage for an entity or set a default type.</para>
    /// <para>Examples</para>
    /// <para>We want to have a default Azure storage for all entities but we want a specific SkyDrive storage for a specific entity.</para>
    /// <code>
    /// &lt;binaryServices typeName="azure"&gt;
    ///   &lt;entity name="Company" entityFullTypeName="My.CompanyEntity" typeName="skydrive" &gt;
    ///     &lt;skydrive applicationIdentifier="{YOUR-APPLICATION-ID}" clientSecret="" accessToken=""&gt;
    ///       &lt;url downloadUrl="{url}"&gt;&lt;/url&gt;
    ///       &lt;error error="invalid_token" description="Invalid access token"&gt;&lt;/error&gt;
    ///     &lt;/skydrive&gt;
    ///   &lt;/entity&gt;
    /// &lt;/binaryServices&gt;
    /// </code>
    /// </remarks>
    /// <seealso cref="SqlServerBinaryLargeObject"/>
    /// <seealso cref="IGalreToPersistenceHook.BinaryLargeObjectTypeName"/>
    public class BinaryServicesEntityConfiguration
    {
        /// <summary>
        /// Construct a BinaryServicesEntityConfiguration class for a specific entity.
        /// </summary>
        /// <param name="context">The <see cref="GalreToContext"/> that applies to this operation.</param>
        /// <param name="entityFullTypeName">The entity full type name that will use this storage.</param>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> is null.</exception>
		public BinaryServicesEntityConfiguration(GalreToContext context, string entityFullTypeName)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            EntityFullTypeName = entityFullTypeName;

            // The element is resolved before Construct so that derived types overriding Construct
            // receive the entity-specific element.
            XmlElement element = GetElement(context, entityFullTypeName);

            Construct(context, entityFullTypeName, element);
        }

        /// <summary>
        /// Construct a BinaryServicesEntityConfiguration class for a specific entity.
        /// </summary>
        /// <param name="context">The <see cref="GalreToContext"/> that applies to this operation.</param>
        /// <param name="entityFullTypeName">The entity full type name that will use this storage.</param>
        /// <param name="element">The root XML element to use.</param>
        protected virtual void Construct(GalreToContext context, string entityFullTypeName, XmlElement element)
        {
            EntityFullTypeName = entityFullTypeName;

            string binaryLargeObjectTypeName = null;

            // The hook's type name takes precedence; an empty string from the hook is treated the
            // same as no hook.
            if (context.Configuration.PersistenceHook != null)
            {
                // hook can override type name
                binaryLargeObjectTypeName = context.Configuration.PersistenceHook.BinaryLargeObjectTypeName;
            }

            // Falls back to SQL Server storage, so the property is never null or empty after
            // construction.
            if (string.IsNullOrEmpty(binaryLargeObjectTypeName))
            {
                // SQL server is the default
                binaryLargeObjectTypeName = typeof(SqlServerBinaryLargeObject).AssemblyQualifiedName;
            }

            BinaryLargeObjectTypeName = binaryLargeObjectTypeName;
        }

        /// <summary>
		/// Gets an XML attribute value converted to the specified type
		/// from a list of <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="name">The XML attribute name.</param>
		/// <param name="defaultValue">The default value to return (used in case of error).</param>
		/// <param name="elements">An array of <see cref="XmlNode"/> to parse.</param>
		/// <typeparam name="T">The <see cref="Object"/> type to return.</typeparam>
		/// <returns>
		/// An <see cref="Object"/> of type T from an XML attribute value.
		/// </returns>
		/// <remarks>
		/// First the method looks for an attribute in the first element.
		/// If the attribute doesn't exist, method moves to the next element.
		/// </remarks>
		public static T GetXmlAttribute<T>(string name, T defaultValue, params XmlElement[] elements)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
            }

            if (elements != null)
			{
				// Elements are checked in order and the first one carrying the attribute wins,
				// even if its value fails to convert; a null entry in the array throws.
				foreach (XmlElement element in elements)
				{
					XmlAttribute attribute = element.Attributes[name];
					if (attribute != null)
					{
						// The default value is also passed to the conversion, which supplies the
						// target type T.
						return ConvertUtilities.ChangeType(attribute.Value, defaultValue);
					}
				}
			}

			return defaultValue;
		}

        /// <summary>
        /// Gets an entity configuration element.
        /// </summary>
        /// <param name="context">The <see cref="GalreToContext"/> that applies to this operation.</param>
        /// <param name="entityFullTypeName">The entity full type name.</param>
        /// <returns>An <see cref="XmlElement"/> to use to find the configuration.</returns>
        private static XmlElement GetElement(GalreToContext context, string entityFullTypeName)
        {
            // With no entity name the root binaryServices element is used for every lookup.
            if (entityFullTypeName == null)
            {
                return context.Configuration.BinaryServices.Element;
            }

            XmlElement binaryServicesEntityConfigurationElement = null;
            // Only direct entity children of the root are searched; the first whose
            // entityFullTypeName matches exactly (case-sensitive) is taken.
            XmlNodeList candidates = context.Configuration.BinaryServices.Element.SelectNodes("entity");
            if (candidates != null)
            {
                foreach (XmlNode node in candidates)
                {
                    XmlElement candidate = node as XmlElement;
                    if (candidate != null && candidate.HasAttribute("entityFullTypeName") && candidate.GetAttribute("entityFullTypeName") == entityFullTypeName)
                    {
                        binaryServicesEntityConfigurationElement = candidate;
                        break;
                    }
                }
            }

            // No matching child means the entity falls back to the root element, so root
            // attributes act as defaults for all entities.
            if (binaryServicesEntityConfigurationElement == null)
            {
                binaryServicesEntityConfigurationElement = context.Configuration.BinaryServices.Element;
            }

            return binaryServicesEntityConfigurationElement;
        }

        internal static Type GetType(GalreToContext context, string entityFullTypeName)
        {
            XmlElement element = GetElement(context, entityFullTypeName);

            // get the entity configuration type to use
            string typeName = null;

            // Only hooks implementing the second hook interface can choose the configuration type;
            // an older hook is ignored here.
            var hook = context.Configuration.PersistenceHook as IGalreToPersistenceHook2;
            if (hook != null)
            {
                typeName = hook.BinaryServicesEntityConfigurationTypeName;
            }

            if (string.IsNullOrEmpty(typeName))
            {
                typeName = typeof(BinaryServicesEntityConfiguration).AssemblyQualifiedName;
            }

            // An attribute on the entity element wins over one on the root element; when neither
            // has it, the root element's typeName attribute is read, with typeName as its default.
            var configurationTypeName = BinaryServicesEntityConfiguration.GetXmlAttribute("binaryServicesTypeName", (string)null, element, context.Configuration.BinaryServices.Element);
            if (configurationTypeName == null)
            {
                configurationTypeName = XmlUtilities.GetAttribute(context.Configuration.BinaryServices.Element, "typeName", typeName);
            }

            // aliases
            if (configurationTypeName != null && string.Compare(configurationTypeName, "azure", StringComparison.OrdinalIgnoreCase) == 0)
            {
                typeName = "GalreTo.Runtime.Azure.AzureBinaryServicesEntityConfiguration, GalreTo.Runtime.Azure";
            }
            if (configurationTypeName != null && string.Compare(configurationTypeName, "azure2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                typeName = "GalreTo.Runtime.Azure.AzureBinaryServicesEntityConfiguration, GalreTo.Runtime.Azure";
            }
            if (configurationTypeName != null && string.Compare(configurationTypeName, "filesystem", StringComparison.OrdinalIgnoreCase) == 0)
            {
                typeName = typeof(FileSystemBinaryServicesEntityConfiguration).AssemblyQualifiedName;
            }
            if (configurationTypeName != null && string.Compare(configurationTypeName, "skydrive", StringComparison.OrdinalIgnoreCase) == 0)
            {
                typeName = typeof(SkyDriveBinaryServicesEntityConfiguration).AssemblyQualifiedName;
            }

            // A binaryServicesEntityConfigurationTypeName attribute on the selected element
            // overrides both the alias and the hook choice.
            var entityConfigurationTypeName = XmlUtilities.GetAttribute(element, "binaryServicesEntityConfigurationTypeName", typeName);
            // Throws rather than returning null when the resolved type cannot be loaded, so a
            // wrong alias target or type name fails here.
            return Type.GetType(entityConfigurationTypeName, true);
        }

        private Type _type;

        internal Type BinaryLargeObjectType
        {
            get
            {
                // Resolved once and cached; throws if the name cannot be loaded, and a null name
                // throws as well.
                return _type ?? (_type = Type.GetType(BinaryLargeObjectTypeName, true));
            }
        }

        private string _binaryLargeObjectTypeName;

        /// <summary>
        /// Gets or sets the binary large object type name.
        /// </summary>
        public string BinaryLargeObjectTypeName
        {
            get
            {
                return _binaryLargeObjectTypeName;
            }
            set
            {
                // Setting the same name keeps the cached type; a different name clears the cache
                // so the next read reloads it.
                if (value == _binaryLargeObjectTypeName)
                {
                    return;
                }

                _binaryLargeObjectTypeName = value;
                _type = null;
            }
        }

        /// <summary>
        /// Gets the entity FullTypeName.
        /// </summary>
        /// <value>The entity FullTypeName.</value>
        public string EntityFullTypeName { get; private set; }
    }
}
