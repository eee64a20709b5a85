using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Reads the configuration of a context from the application configuration section named after the context slot.
    /// </summary>
    /// <remarks>
    /// The section is declared with <see cref="GalreToConfigurationSectionHandler"/>, e.g.
    /// <c>&lt;Sample connectionString="..." persistenceTypeName="..." persistenceHookTypeName="..."&gt;&lt;binaryServices .../&gt;&lt;/Sample&gt;</c>.
    /// </remarks>
    public partial class GalreToConfiguration
    {
        /// <summary>The default server used in default connection strings.</summary>
        public const string DefaultServer = "127.0.0.1";

        private XmlElement _element;
        private IGalreToPersistenceHook _persistenceHook;
        private bool _persistenceHookLoaded;
        private CustomThreadPool _collectionsThreadPool;
        private string _connectionString;

        /// <summary>Gets the server named by the CF_DEFAULT_PERSISTENCE_SERVER environment variable, or the local server.</summary>
        public static string DefaultPersistenceServer
        {
            get { return Environment.GetEnvironmentVariable(GalreToDefaultPersistenceServerVariable).Nullify(true) ?? DefaultServer; }
        }

        /// <summary>Gets the default connection string of a database name: integrated security on the default server.</summary>
        public static string GetDefaultConnectionString(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.ApplicationName = name;
            builder.DataSource = DefaultPersistenceServer;
            builder.InitialCatalog = name;
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Gets a value indicating whether meta data files are kept in alternate streams of the files they describe:
        /// the "GalreTo.AlternateMdFiles" application setting, false by default.
        /// </summary>
        public static bool AlternateMdFiles
        {
            get { return ConvertUtilities.ToBoolean(ConfigurationManager.AppSettings[GalreToSectionsPrefix + ".AlternateMdFiles"], false); }
        }

        /// <summary>
        /// Adds or updates, in an application configuration file, the section of a context (declared with <see cref="GalreToConfigurationSectionHandler"/>)
        /// and its attributes. Returns true when the file changed.
        /// </summary>
        public static bool AddRuntimeSectionToFile(string configFilePath, string sectionName, params GalreTo.Runtime.Utilities.Pair<string, string>[] attributes)
        {
            if (configFilePath == null)
                throw new ArgumentNullException("configFilePath");

            if (sectionName == null)
                throw new ArgumentNullException("sectionName");

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            if (System.IO.File.Exists(configFilePath))
            {
                doc.Load(configFilePath);
            }
            if (doc.DocumentElement == null)
            {
                doc.AppendChild(doc.CreateElement("configuration"));
            }

            string before = doc.OuterXml;
            XmlElement root = doc.DocumentElement;
            XmlElement sections = root.SelectSingleNode("configSections") as XmlElement;
            if (sections == null)
            {
                sections = doc.CreateElement("configSections");
                root.PrependChild(sections);
            }

            XmlElement declaration = null;
            foreach (XmlElement e in sections.SelectNodes("section"))
            {
                if (e.GetAttribute("name") == sectionName)
                {
                    declaration = e;
                }
            }
            if (declaration == null)
            {
                declaration = doc.CreateElement("section");
                declaration.SetAttribute("name", sectionName);
                sections.AppendChild(declaration);
            }
            declaration.SetAttribute("type", typeof(GalreToConfigurationSectionHandler).FullName + ", " + typeof(GalreToConfigurationSectionHandler).Assembly.GetName().Name);

            XmlElement section = null;
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node is XmlElement && node.Name == sectionName)
                {
                    section = (XmlElement)node;
                }
            }
            if (section == null)
            {
                section = doc.CreateElement(sectionName);
                root.AppendChild(section);
            }

            if (attributes != null)
            {
                foreach (GalreTo.Runtime.Utilities.Pair<string, string> attribute in attributes)
                {
                    if (attribute != null && attribute.First != null)
                    {
                        section.SetAttribute(attribute.First, attribute.Second ?? string.Empty);
                    }
                }
            }

            if (doc.OuterXml == before)
                return false;

            GalreTo.Runtime.Utilities.IOUtilities.PathCreateDirectory(configFilePath);
            doc.Save(configFilePath);
            return true;
        }

        /// <summary>Gets the product icon.</summary>
        public static System.Drawing.Icon GalreToIcon
        {
            get { return Resources.SR.GalreToIcon; }
        }

        /// <summary>Escapes a database name for a SQL Server identifier: brackets around it, closing brackets doubled.</summary>
        public static string EscapeDatabaseName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name.StartsWith("[") && name.EndsWith("]"))
                return name;

            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>Gets the name of the project descriptor type, from the "GalreTo.ProjectDescriptorTypeName" application setting.</summary>
        public static string ProjectDescriptorTypeName
        {
            get { return ConfigurationManager.AppSettings[GalreToSectionsPrefix + ".ProjectDescriptorTypeName"].Nullify(true) ?? typeof(Model.ProjectDescriptor).AssemblyQualifiedName; }
        }

        /// <summary>Gets a value indicating whether project descriptors write passwords, from the "GalreTo.ProjectDescriptorOutputsPasswords" application setting.</summary>
        public static bool ProjectDescriptorOutputsPasswords
        {
            get { return ConvertUtilities.ToBoolean(ConfigurationManager.AppSettings[GalreToSectionsPrefix + ".ProjectDescriptorOutputsPasswords"], false); }
        }

        /// <summary>Gets the key of the context: its slot name.</summary>
        public virtual string ContextKey
        {
            get { return _context != null ? _context.SlotName : null; }
        }

        /// <summary>Gets the configuration element of the context; an empty element when the application has no section for it.</summary>
        public virtual XmlElement Element
        {
            get
            {
                if (_element == null)
                {
                    XmlNode node = null;
                    try
                    {
                        node = ConfigurationManager.GetSection(ContextKey ?? GalreToSectionsPrefix) as XmlNode;
                    }
                    catch (ConfigurationErrorsException)
                    {
                        // a section declared with another handler
                    }

                    _element = node as XmlElement;
                    if (_element == null)
                    {
                        XmlDocument doc = new XmlDocument();
                        _element = doc.CreateElement(XmlConvert.EncodeLocalName(ContextKey ?? GalreToSectionsPrefix));
                        doc.AppendChild(_element);
                    }
                }
                return _element;
            }
        }

        /// <summary>Gets the "binaryServices" child element, created when missing.</summary>
        protected virtual XmlElement BinaryServicesElement
        {
            get
            {
                XmlElement element = Element.SelectSingleNode("binaryServices") as XmlElement;
                if (element == null)
                {
                    element = Element.OwnerDocument.CreateElement("binaryServices");
                    Element.AppendChild(element);
                }
                return element;
            }
        }

        /// <summary>
        /// Gets or sets the connection string: the "connectionString" attribute ("{name}" names an application connection string),
        /// else the application connection string named after the context, else the default connection string.
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                if (_connectionString == null)
                {
                    string cs = ConvertUtilities.ExpandEnvironmentVariables(XmlUtilities.GetAttribute(Element, "connectionString", (string)null)).Nullify(true);
                    if (cs != null && cs.StartsWith("{") && cs.EndsWith("}"))
                    {
                        ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[cs.Substring(1, cs.Length - 2)];
                        cs = settings != null ? settings.ConnectionString : null;
                    }

                    if (cs == null && ContextKey != null)
                    {
                        ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ContextKey];
                        cs = settings != null ? settings.ConnectionString : null;
                    }

                    _connectionString = cs ?? GetDefaultConnectionString(ContextKey ?? GalreToSectionsPrefix);
                }
                return _connectionString;
            }
            set { _connectionString = value; }
        }

        /// <summary>Gets the assembly-qualified name of the connection type: the "persistenceTypeName" attribute, else the SQL Server connection.</summary>
        public virtual string PersistenceTypeName
        {
            get { return _persistenceTypeName ?? XmlUtilities.GetAttribute(Element, "persistenceTypeName", (string)null).Nullify(true) ?? typeof(SqlConnection).AssemblyQualifiedName; }
            set { _persistenceTypeName = value; }
        }

        private string _persistenceTypeName;

        /// <summary>Gets the persistence hook named by the "persistenceHookTypeName" attribute, or null.</summary>
        public virtual IGalreToPersistenceHook PersistenceHook
        {
            get
            {
                if (!_persistenceHookLoaded)
                {
                    string typeName = XmlUtilities.GetAttribute(Element, "persistenceHookTypeName", (string)null).Nullify(true);
                    if (typeName != null)
                    {
                        _persistenceHook = (IGalreToPersistenceHook)Activator.CreateInstance(Type.GetType(typeName, true));
                        BasePersistenceHook hook = _persistenceHook as BasePersistenceHook;
                        if (hook != null)
                        {
                            hook.Configuration = this;
                        }
                    }
                    _persistenceHookLoaded = true;
                }
                return _persistenceHook;
            }
            set
            {
                _persistenceHook = value;
                _persistenceHookLoaded = true;
            }
        }

        /// <summary>Stores a value in the persistence hook's context data.</summary>
        public virtual void SetHookData(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (PersistenceHook != null && PersistenceHook.ContextData != null)
            {
                PersistenceHook.ContextData[name] = value;
            }
        }

        /// <summary>Gets the command timeout in seconds: the "commandTimeout" attribute, 30 by default.</summary>
        public virtual int CommandTimeout
        {
            get { return XmlUtilities.GetAttribute(Element, "commandTimeout", 30); }
        }

        /// <summary>Gets a value indicating whether connection pools are cleared when a command fails: the "clearPoolsOnException" attribute.</summary>
        public virtual bool MustClearPoolsOnException
        {
            get { return XmlUtilities.GetAttribute(Element, "clearPoolsOnException", true); }
        }

        /// <summary>Gets a value indicating whether the connection closes when a command completes: the "closeConnectionOnCompleteCommand" attribute.</summary>
        public virtual bool MustCloseConnectionOnCompleteCommand
        {
            get { return XmlUtilities.GetAttribute(Element, "closeConnectionOnCompleteCommand", true); }
        }

        /// <summary>Gets a value indicating whether nested commands are reported: the "trackNestedCommand" attribute.</summary>
        public virtual bool MustTrackNestedCommand
        {
            get { return XmlUtilities.GetAttribute(Element, "trackNestedCommand", false); }
        }

        /// <summary>Gets the thread pool that loads pages of client collections.</summary>
        public virtual CustomThreadPool CollectionsThreadPool
        {
            get { return _collectionsThreadPool ?? (_collectionsThreadPool = new CustomThreadPool()); }
        }

        /// <summary>Gets the page size of client collections: the "pageSize" attribute.</summary>
        public virtual int CurrentPageSize
        {
            get { return XmlUtilities.GetAttribute(Element, "pageSize", 50); }
        }

        /// <summary>Gets the number of pages client collections keep: the "pageCount" attribute.</summary>
        public virtual int CurrentPageCount
        {
            get { return XmlUtilities.GetAttribute(Element, "pageCount", 10); }
        }

        /// <summary>Gets the step used to search the last page: the "lastPageSearchIncrementStep" attribute.</summary>
        public virtual int CurrentLastPageSearchIncrementStep
        {
            get { return XmlUtilities.GetAttribute(Element, "lastPageSearchIncrementStep", 1000); }
        }

        /// <summary>Gets or sets the page size of the next client collection, or -1.</summary>
        public virtual int NextPageSize { get; set; } = -1;

        /// <summary>Gets or sets the page count of the next client collection, or -1.</summary>
        public virtual int NextPageCount { get; set; } = -1;

        /// <summary>Gets or sets the page wait timeout of the next client collection, or -1.</summary>
        public virtual int NextPageWaitTimeout { get; set; } = -1;

        /// <summary>Gets or sets the last page search step of the next client collection, or -1.</summary>
        public virtual int NextLastPageSearchIncrementStep { get; set; } = -1;
    }

    /// <summary>
    /// Reads a context configuration section as its XML element.
    /// </summary>
    public class GalreToConfigurationSectionHandler : IConfigurationSectionHandler
    {
        /// <inheritdoc/>
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
