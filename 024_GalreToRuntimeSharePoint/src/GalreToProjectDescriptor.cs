using System;
using System.Collections.Generic;
using System.Text;
using GalreTo.Runtime.UI;
using System.Web.UI.WebControls;
using System.Web.UI;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using System.Xml;
using System.Globalization;
using System.Threading;
using Microsoft.SharePoint;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Represents a GalreTo Project descriptor.
    /// </summary>
    public abstract class GalreToProjectDescriptor : IFormattable
    {
        /// <summary>
        /// The cultures.
        /// </summary>
        private CultureInfo[] _cultures;

        /// <summary>
        /// The default culture.
        /// </summary>
        private CultureInfo _defaultCulture;

        /// <summary>
        /// The sync object.
        /// </summary>
        private static object _syncObject;

        /// <summary>
        /// The configuration.
        /// </summary>
        private GalreToSharePointConfiguration _configuration;

        /// <summary>
        /// The timeout cache manager.
        /// </summary>
        private TimeoutCacheManager _timeoutCacheManager;

        /// <summary>
        /// Gets the methods page prefix.
        /// </summary>
        /// <value>The methods page prefix.</value>
        public abstract string MethodsPagePrefix { get; }

        /// <summary>
        /// Gets the blob handler path.
        /// </summary>
        /// <value>The blob handler path.</value>
        public abstract string BlobHandlerPath { get; }
        
        /// <summary>
        /// Gets the default namespace.
        /// </summary>
        public abstract string DefaultNamespace { get; }
        
        /// <summary>
        /// WebPart Namespace
        /// </summary>
        public abstract string WebPartsNamespace { get; }
        
        /// <summary>
        /// Gets the name of the default store.
        /// </summary>
        /// <value>The name of the default store.</value>
        public abstract string DefaultStoreName { get; }
        
        /// <summary>
        /// Gets the resource string.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="args">The args.</param>
        public abstract string GetResourceString(CultureInfo culture, string name, string defaultValue, object[] args);

        /// <summary>
        /// Fills the entities tree.
        /// </summary>
        /// <param name="control">The control.</param>
        public abstract void FillEntities(GalreTo.Runtime.SharePoint.WebControls.EntityChoiceTreeViewControl control);

        /// <summary>
        /// Gets the sync object.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                // The sync object is created lazily and without a lock. CompareExchange makes sure
                // all threads end up seeing the same instance even if several create one at once.
                if (_syncObject == null)
                {
                    object o = new object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }

                return _syncObject;
            }
        }

        /// <summary>
        /// The entities.
        /// </summary>
        private Dictionary<string, GalreToEntityDescriptor> _entities = new Dictionary<string, GalreToEntityDescriptor>();
        
        /// <summary>
        /// The enumerations.
        /// </summary>
        private Dictionary<string, GalreToEnumerationDescriptor> _enumerations = new Dictionary<string, GalreToEnumerationDescriptor>();
        
        /// <summary>
        /// The forms.
        /// </summary>
        private Dictionary<string, GalreToFormDescriptor> _forms = new Dictionary<string, GalreToFormDescriptor>();
        
        /// <summary>
        /// The renderers.
        /// </summary>
        private Dictionary<string, GalreToRendererDescriptor> _renderers = new Dictionary<string, GalreToRendererDescriptor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The Office list urls.
        /// </summary>
        private Dictionary<CultureInfo, string> _officeListUrls = new Dictionary<CultureInfo, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToProjectDescriptor"/> class.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="enumerations">The enumerations.</param>
        /// <param name="renderers">The renderers.</param>
        /// <param name="cultures">The cultures.</param>
        public GalreToProjectDescriptor(GalreToEntityDescriptor[] entities, GalreToEnumerationDescriptor[] enumerations, GalreToRendererDescriptor[] renderers, CultureInfo[] cultures)
        {
            // Enumerations are not checked for null here, but the loop over them below would throw
            // NullReferenceException if they were null.
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }

            if (renderers == null)
            {
                throw new ArgumentNullException("renderers");
            }

            if (cultures == null)
            {
                throw new ArgumentNullException("cultures");
            }

            // The hook runs before any field is assigned, so overrides must not depend on cultures
            // or registered descriptors.
            OnConstructing();

            _cultures = cultures;

            if (_cultures.Length > 0)
            {
                // The first culture listed acts as the default. With an empty array, the UI
                // culture of the constructing thread is used instead.
                _defaultCulture = _cultures[0];
            }
            else
            {
                _defaultCulture = CultureInfo.CurrentUICulture;
            }

            foreach (GalreToRendererDescriptor renderer in renderers)
            {
                renderer.Project = this;
                // Renderer keys ignore case, and a duplicate key silently replaces the earlier
                // renderer.
                _renderers[renderer.Key] = renderer;
            }
           
            foreach (GalreToEntityDescriptor entity in entities)
            {
                entity.Project = this;
                // Entities are keyed by full CLR type name with case-sensitive comparison, and a
                // later duplicate replaces the earlier one.
                _entities[entity.EntityType.FullName] = entity;

                foreach (GalreToFormDescriptor entityForm in entity.Forms)
                {
                    // All entity and method forms share one key space. Add throws on a duplicate
                    // form key, which aborts construction.
                    _forms.Add(entityForm.Key, entityForm);
                }

                // The entity's methods are read after entity.Project has been assigned.
                foreach (GalreToMethodDescriptor method in entity.Methods)
                {
                    foreach (GalreToFormDescriptor methodForm in method.Forms)
                    {
                        _forms.Add(methodForm.Key, methodForm);
                    }
                }
            }

            foreach (GalreToEnumerationDescriptor enumeration in enumerations)
            {
                enumeration.Project = this;
                _enumerations[enumeration.EnumerationType.FullName] = enumeration;
            }

            // The cache manager is started only after every descriptor has been registered and
            // before OnConstructed runs.
            _timeoutCacheManager = new TimeoutCacheManager(this);
            _timeoutCacheManager.Start();

            OnConstructed();
        }

        /// <summary>
        /// Gets the timeout cache manager.
        /// </summary>
        /// <value>The timeout cache manager.</value>
        public TimeoutCacheManager TimeoutCacheManager
        {
            get
            {
                return _timeoutCacheManager;
            }
        }

        /// <summary>
        /// Called when constructing.
        /// </summary>
        protected virtual void OnConstructing()
        {
        }

        /// <summary>
        /// Called when constructed.
        /// </summary>
        protected virtual void OnConstructed()
        {
        }

        /// <summary>
        /// Gets the custom renderer for this field and associated consumers or providers methods.
        /// </summary>
        /// <param name="field">The field, could be null.</param>
        /// <param name="type">The type.</param>
        /// <param name="originalRenderer">The original renderer.</param>
        /// <returns>The custom renderer; or <c>null</c>.</returns>
        public virtual GalreToRendererDescriptor GetCustomRenderer(GalreToFieldDescriptor field, RendererType type, GalreToRendererDescriptor originalRenderer)
        {
            return null;
        }

        /// <summary>
        /// Gets a custom data control field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="type">The type.</param>
        /// <param name="hasConsumers">A value indicating whether this field has consumers.</param>
        /// <param name="hasProviders">A value indicating whether this field has providers.</param>
        /// <param name="originalField">The original field.</param>
        /// <returns>
        /// The custom data control field; or <c>null</c>.
        /// </returns>
        public virtual DataControlField GetCustomDataControlField(GalreToFieldDescriptor field, RendererType type, bool hasConsumers, bool hasProviders, DataControlField originalField)
        {
            return null;
        }

        /// <summary>
        /// Gets an <see cref="GalreToRendererDescriptor"/> from its key.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual GalreToRendererDescriptor GetRenderer(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            GalreToRendererDescriptor result;
            if (_renderers.TryGetValue(key, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets a <see cref="GalreToFormDescriptor"/> from its key.
        /// </summary>
        /// <param name="key">The key.</param>
        public virtual GalreToFormDescriptor GetForm(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            GalreToFormDescriptor result;
            if (_forms.TryGetValue(key, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets a <see cref="GalreToEnumerationDescriptor"/> from its type name.
        /// </summary>
        /// <param name="fullTypeName">The full type name.</param>
        public virtual GalreToEnumerationDescriptor GetEnumeration(string fullTypeName)
        {
            if (fullTypeName == null)
            {
                throw new ArgumentNullException("fullTypeName");
            }

            GalreToEnumerationDescriptor result;
            if (_enumerations.TryGetValue(fullTypeName, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the entity from web part document.
        /// </summary>
        /// <param name="webPartDocument">The web part document.</param>
        public virtual GalreToEntityDescriptor GetEntityFromWebPartDocument(XmlDocument webPartDocument)
        {
            if (webPartDocument == null)
            {
                throw new ArgumentNullException("webPartDocument");
            }

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("wp", "http://schemas.microsoft.com/WebPart/v3");

            // The lookup expects a web part v3 document and reads the EntityClrFullTypeName
            // property. If that property is missing or contains only whitespace, the result is
            // null rather than an error.
            XmlNode node = webPartDocument.SelectSingleNode("/webParts/wp:webPart/wp:data/wp:properties/wp:property[@name='EntityClrFullTypeName']", nsmgr);
            if (node == null)
            {
                return null;
            }

            String fullTypeName = node.InnerText.Trim();
            if (string.IsNullOrEmpty(fullTypeName))
            {
                return null;
            }

            return GetEntity(fullTypeName);
        }

        /// <summary>
        /// Gets a <see cref="GalreToEntityDescriptor"/> from its full type name.
        /// </summary>
        /// <param name="fullTypeName">The full type name.</param>
        public virtual GalreToEntityDescriptor GetEntity(string fullTypeName)
        {
            if (fullTypeName == null)
            {
                throw new ArgumentNullException("fullTypeName");
            }

            GalreToEntityDescriptor result;
            if (_entities.TryGetValue(fullTypeName, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>The entities.</value>
        public IEnumerable<GalreToEntityDescriptor> Entities
        {
            get
            {
                return _entities.Values;
            }
        }

        /// <summary>
        /// Gets the enumerations.
        /// </summary>
        /// <value>The enumerations.</value>
        public IEnumerable<GalreToEnumerationDescriptor> Enumerations
        {
            get
            {
                return _enumerations.Values;
            }
        }

        /// <summary>
        /// Gets the forms.
        /// </summary>
        /// <value>The forms.</value>
        public IEnumerable<GalreToFormDescriptor> Forms
        {
            get
            {
                return _forms.Values;
            }
        }

        /// <summary>
        /// Gets the renderers.
        /// </summary>
        /// <value>The renderers.</value>
        public IEnumerable<GalreToRendererDescriptor> Renderers
        {
            get
            {
                return _renderers.Values;
            }
        }

        /// <summary>
        /// Gets the default culture.
        /// </summary>
        public virtual CultureInfo DefaultCulture
        {
            get
            {
                return _defaultCulture;
            }
        }

        /// <summary>
        /// Gets all supported cultures.
        /// </summary>
        public virtual CultureInfo[] Cultures
        {
            get
            {
                return _cultures;
            }
        }

        /// <summary>
        /// Gets the type of the virtual control provider.
        /// </summary>
        /// <value>The type of the virtual control provider.</value>
        public virtual Type VirtualControlProviderType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the form as a <see cref="Control"/> (i.e. <c>MyForm.ascx</c>), applying paging and parent informations.
        /// Use <see cref="VirtualControlProviderType"/> to get the caller type.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="form">The form.</param>
        /// <param name="options">The options.</param>
        public virtual Control GetForm(Page page, GalreToFormDescriptor form, VirtualControlPath options)
        {
            return null;
        }

        /// <summary>
        /// Builds (instanciates + returns the virtual path of) the specified form (i.e. <c>MyForm.ascx</c>), applying paging and parent informations.
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="options">The options.</param>
        public virtual string BuildForm(GalreToFormDescriptor form, VirtualControlPath options)
        {
            return null;
        }

        /// <summary>
        /// Gets the name of the virtual page for the specified page type.
        /// </summary>
        /// <param name="pageType">Type of the page.</param>
        /// <returns>The page name.</returns>
        public virtual string GetPageName(GalreToWebPartPageType pageType)
        {
            // Any page type not listed here, including future values, maps to "L".
            switch (pageType)
            {
                case GalreToWebPartPageType.Popup :
                    return "P";

                case GalreToWebPartPageType.Association :
                    return "A";

                case GalreToWebPartPageType.Form :
                    return "F";

                default:
                    return "L";
            }
        }

        /// <summary>
        /// Creates an WebPart project class instance using its name.
        /// </summary>
        /// <typeparam name="T">The project object type.</typeparam>
        public virtual T CreateProjectObject<T>()
        {
            // The project object type is resolved by name: the web parts namespace plus the simple
            // name of T, loaded from the assembly of the concrete project type. Missing types
            // throw.
            Type type = AssemblyUtilities.GetType(WebPartsNamespace + "." + typeof(T).Name, true, Assembly.GetAssembly(GetType()));
            object o = Activator.CreateInstance(type);
            // This guards against a type with the right name that does not derive from T.
            if (!typeof(T).IsAssignableFrom(o.GetType()))
            {
                throw new GalreToRuntimeSharePointException(Resources.SR.GetString("notAProjectObject", typeof(T).FullName));
            }

            return (T) o;
        }

        /// <summary>
        /// Gets the project object type.
        /// </summary>
        /// <param name="type">The type.</param>
        public virtual Type GetProjectObjectType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return AssemblyUtilities.GetType(WebPartsNamespace + "." + type.Name, true, Assembly.GetAssembly(GetType()));
        }

        /// <summary>
        /// Adds the office list URL.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="url">The URL.</param>
        public void AddOfficeListUrl(CultureInfo culture, string url)
        {
            // A later call for the same culture replaces the earlier URL. The stored value is
            // relative and is prefixed on read.
            _officeListUrls[culture] = url;
        }

        /// <summary>
        /// Gets the office list URL.
        /// </summary>
        /// <param name="culture">The culture.</param>
        public virtual string GetOfficeListUrl(CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            string url;
            if (_officeListUrls.TryGetValue(culture, out url))
            {
                return Configuration.OfficeListBaseUrl + url;
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="GalreToSharePointConfiguration"/> instance.
        /// </summary>
        /// <value>The configuration.</value>
        public virtual GalreToSharePointConfiguration Configuration
        {
            get
            {
                // Lazy creation without a lock; concurrent first calls may create separate
                // configuration instances.
                if (_configuration == null)
                {
                    _configuration = new GalreToSharePointConfiguration(this);
                }

                return _configuration;
            }
        }

        /// <summary>
        /// Gets a string resource value with the defined <see cref="CultureInfo.CurrentUICulture"/> and <see cref="DefaultCulture"/>.
        /// </summary>
        /// <param name="name">The resource name.</param>
        /// <param name="defaultValue">The default value.</param>
        public string GetResourceString(string name, string defaultValue)
        {
            // Passing a null culture and null arguments leaves culture selection to the concrete
            // GetResourceString.
            return GetResourceString(null, name, defaultValue, null);
        }

        /// <summary>
        /// Gets a global string value with the specified name, in the default culture.
        /// Resource keys should begin with the "CFWSS_" prefix.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="arguments">The arguments.</param>
        public virtual string GetGlobalResourceString(string name, params object[] arguments)
        {
            if (name == null)
            {
                return null;
            }

            // The arguments are not applied to the text. The bare name serves as the fallback when
            // the prefixed key has no resource.
            return GetResourceString("CFWSS_" + name, name);
        }

        /// <summary>
        /// Gets a string value with the specified name if the specified name begins with '$' and ends with '$'.
        /// In that case, the string is also formatted.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="arguments">The args.</param>
        public virtual string GetPrefixedResourceString(string name, params object[] arguments)
        {
            if (name == null)
            {
                return null;
            }

            // Only names both starting and ending with '$' are treated as keys; any other name is
            // returned unchanged.
            if (!name.StartsWith("$") || !name.EndsWith("$"))
            {
                return name;
            }

            // The inner text is formatted before the lookup, so the formatted key is also the
            // fallback text. For example, "$Item{0}$" with 3 looks up "Item3". A lone "$" has
            // length 1, which makes Substring throw.
            name = string.Format(name.Substring(1, name.Length - 2), arguments);

            return GetResourceString(name, name);
        }

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">The <see cref="T:System.String"/> specifying the format to use.<br/>-or-<br/>Null to use the default format defined for the type of the <see cref="T:System.IFormattable"/> implementation.</param>
        /// <param name="formatProvider"><c>Not Used</c></param>
        /// <returns>
        /// A <see cref="T:System.String"/> containing the value of the current instance in the specified format.
        /// </returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
