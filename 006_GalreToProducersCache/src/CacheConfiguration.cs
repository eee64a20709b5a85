/*
 * Reads caching settings for an entity, and for its methods, from a "cfpc:cache" XML child
 * element, using fallbacks when the element or its attributes are missing. GetCacheElement finds
 * that element, else uses a supplied default element, else creates an empty one. Method settings
 * come first from SimpleCacheConfiguration; otherwise they read the method's own element, falling
 * back to the entity's element. The base entity's settings are built lazily, falling back to the
 * project's element. All lookups share one static namespace manager.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime.Caching;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.Cache
{
    public sealed class CacheConfiguration : ICacheConfiguration
    {
        private static readonly XmlNamespaceManager _nsmgr;

        static CacheConfiguration()
        {
            _nsmgr = new XmlNamespaceManager(new NameTable());
            // The prefix must match the "cfpc:" used in the XPath query, and the URI must match
            // the one used when an empty cache element is created.
            _nsmgr.AddNamespace("cfpc", "http://www.vendor.example/codefluent/producers.cache/2005/1");
        }

        private readonly Entity _entity;
        private readonly XmlElement _cacheElement;
        private CacheConfiguration _baseConfiguration;
        private readonly bool _defaultEnabled;

        internal CacheConfiguration(XmlElement cacheElement, Entity entity, bool defaultEnabled)
        {
            _cacheElement = cacheElement;
            _entity = entity;
            _defaultEnabled = defaultEnabled;
        }

        internal static XmlElement GetCacheElement(Node node, XmlElement defaultElement)
        {
            return GetCacheElement(node.Element, defaultElement);
        }

        internal static XmlElement GetCacheElement(XmlElement element, XmlElement defaultElement)
        {
            // The relative XPath matches only direct child elements named cache in this namespace.
            XmlElement cacheElement = element.SelectSingleNode("cfpc:cache", _nsmgr) as XmlElement;
            if (cacheElement == null)
            {
                if (defaultElement == null)
                    cacheElement = element.OwnerDocument.CreateElement("cfpc", "cache", "http://www.vendor.example/codefluent/producers.cache/2005/1");
                else
                    cacheElement = defaultElement;
            }

            return cacheElement;
        }

        public bool IsEnabled
        {
            get
            {
                // A missing attribute yields the defaultEnabled value passed to the constructor.
                return XmlUtilities.GetAttribute(_cacheElement, "enabled", _defaultEnabled);
            }
        }

        public bool IsSetEnabled
        {
            get
            {
                // Falls back to the effective IsEnabled, so enabled="false" without a setEnabled
                // attribute makes this false as well.
                return XmlUtilities.GetAttribute(_cacheElement, "setEnabled", IsEnabled);
            }
        }

        public bool IsLegacySetEnabledCheck
        {
            get
            {
                return XmlUtilities.GetAttribute(_cacheElement, "legacySetEnabledCheck", false);
            }
        }

        public CacheConfiguration BaseConfiguration
        {
            get
            {
                // Non-derived entities have no base, so IsBaseEnabled and IsBaseSetEnabled both
                // return false.
                if (!_entity.IsProjectDerived)
                    return null;

                if (_baseConfiguration == null)
                    _baseConfiguration = new CacheConfiguration(GetCacheElement(_entity.BaseEntity, GetCacheElement(_entity.Project, (XmlElement)null)), _entity.BaseEntity, _defaultEnabled);

                return _baseConfiguration;
            }
        }

        public bool IsBaseEnabled
        {
            get
            {
                if (this.BaseConfiguration == null)
                    return false;

                return this.BaseConfiguration.IsEnabled;
            }
        }

        public bool IsBaseSetEnabled
        {
            get
            {
                if (this.BaseConfiguration == null)
                    return false;

                return this.BaseConfiguration.IsSetEnabled;
            }
        }

        public IEnumerable<MethodType> AllowedMethodTypes
        {
            get
            {
                return new MethodType[] { MethodType.Load, MethodType.LoadOne };
            }
        }

        public ICacheConfiguration GetMethodConfiguration(Method method)
        {
            // Methods default to this entity's effective enabled state.
            return GetMethodConfiguration(method, this.IsEnabled);
        }

        public ICacheConfiguration GetMethodConfiguration(Method method, bool defaultEnabled)
        {
            if (method == null)
                throw new ArgumentNullException("method");
            if (!method.Entity.IsEquivalent(_entity))
                throw new ArgumentException(null, "method");

            SimpleCacheConfiguration mc = SimpleCacheConfiguration.Get(method, defaultEnabled);
            // A non-null SimpleCacheConfiguration takes precedence over the XML settings.
            if (mc != null)
                return mc;

            // A method without its own cache element reads this entity's whole element, not a
            // merge of both elements.
            return new CacheConfiguration(GetCacheElement(method, _cacheElement), _entity, defaultEnabled);
        }

        public string TypeName
        {
            get
            {
                // Defaults to the assembly-qualified name of SimpleCacheManager.
                return XmlUtilities.GetAttribute(_cacheElement, "typeName", typeof(SimpleCacheManager).AssemblyQualifiedName);
            }
        }

        public string BuildCacheKeyMethod
        {
            get
            {
                return XmlUtilities.GetAttribute(_cacheElement, "buildCacheKeyMethod", (string)null);
            }
        }

        public string AssemblyPath
        {
            get
            {
                return GetAssemblyPath(_cacheElement, this.TypeName);
            }
        }

        internal static string GetAssemblyPath(XmlElement element, string typeName)
        {
            string defaultPath = null;
            // A null type name leaves no default, so only the assemblyPath attribute can supply a
            // path.
            if (typeName != null)
                defaultPath = GalreTo.Runtime.Utilities.AssemblyUtilities.GetAssemblyPath(typeName);

            return XmlUtilities.GetAttribute(element, "assemblyPath", defaultPath);
        }
    }
}
