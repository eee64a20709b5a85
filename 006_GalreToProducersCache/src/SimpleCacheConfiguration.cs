/*
 * Resolves cache settings for a model node from attributes in the cache producer namespace, read
 * on the project, the enclosing entity and the node itself, with later levels overriding earlier
 * ones. Get is the entry point: it redirects sets to their item entity, and it returns null when
 * caching is off by default and no enable attribute is found. Enable flags for a project-derived
 * entity default to a lazily built configuration for its base entity, which recurses up the
 * derivation chain. TypeName picks a localized or simple cache manager by default, and
 * AssemblyPath is derived from the resolved TypeName.
 */
using System;
using System.Collections.Generic;


using GalreTo.Model;
using GalreTo.Model.Code;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Caching;

using Nullable = GalreTo.Model.Code.Nullable;

namespace GalreTo.Producers.Cache
{
    public class SimpleCacheConfiguration
        : ICacheConfiguration
    {
        /// <summary>
        /// Node whose own attributes are read last, so they take precedence over project and
        /// parent-entity values.
        /// </summary>
        private Node _node;
        /// <summary>
        /// Starting value for the enabled cascade when there is no base configuration.
        /// </summary>
        private bool _defaultEnabled;
        /// <summary>
        /// Cached by BaseConfiguration; stays null for nodes that are not project-derived entities,
        /// so those nodes re-check on each access.
        /// </summary>
        private SimpleCacheConfiguration _baseConfiguration;

        public SimpleCacheConfiguration(Node node, bool defaultEnabled)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            _node = node;
            _defaultEnabled = defaultEnabled;
        }

        private bool HasLocalizationPattern()
        {
            if (_node.Project == null)
                return false;
            return _node.Project.HasPattern("SytaRa.Localization");
        }

        /// <summary>
        /// True if the node carries enabled or setEnabled in the cache namespace, or, for a
        /// project-derived entity, if any entity up its base chain does; project and parent-entity
        /// attributes are not consulted here.
        /// </summary>
        private static bool HasSimpleConfiguration(Node node)
        {
            if (node.Element.HasAttribute("enabled", Constants.CacheProducerNamespaceUri) ||
                node.Element.HasAttribute("setEnabled", Constants.CacheProducerNamespaceUri))
                return true;

            Entity entity = node as Entity;
            return entity != null && entity.IsProjectDerived && HasSimpleConfiguration(entity.BaseEntity);
        }

        public static SimpleCacheConfiguration Get(Node node, bool defaultEnabled)
        {
            if (node == null)
                throw new ArgumentNullException("entity");

            // A set gets no configuration of its own; it is resolved as its item entity, so the
            // returned object's node is that entity.
            Set set = node as Set;
            if (set != null)
                return Get(set.ItemEntity, defaultEnabled);

            // With caching on by default every node gets a configuration; otherwise only nodes
            // accepted by HasSimpleConfiguration do.
            if (!defaultEnabled && !HasSimpleConfiguration(node))
                return null;

            return new SimpleCacheConfiguration(node, defaultEnabled);
        }

        /// <summary>
        /// Resolves a tri-state flag in the order project, enclosing entity, node, with each read
        /// taking the value so far as its fallback; only an explicit True result counts. Example:
        /// default true, project enabled False and the node unset give False, so false is returned.
        /// </summary>
        private bool IsBoolTrue(string name, bool defaultEnabled)
        {
            Nullable value = defaultEnabled ? Nullable.True : Nullable.False;

            // A project node reads only its own element, and an entity node skips the
            // parent-entity step because its own element is read below.
            if (!(_node is Project))
            {
                Project project = _node.Project;
                if (project != null)
                    value = project.Element.GetAttribute<Nullable>(name, Constants.CacheProducerNamespaceUri, value);

                if (!(_node is Entity))
                {
                    Entity entity = Node.GetParentNode<Entity>(_node);
                    if (entity != null)
                        value = entity.Element.GetAttribute<Nullable>(name, Constants.CacheProducerNamespaceUri, value);
                }
            }

            value = _node.Element.GetAttribute(name, Constants.CacheProducerNamespaceUri, value);
            return value == Nullable.True;
        }

        public virtual IEnumerable<MethodType> AllowedMethodTypes
        {
            get
            {
                // A new array is built on each call.
                return new MethodType[] { 
                    MethodType.Get,
                    MethodType.GetByForeignKey,
                    MethodType.GetByPrimaryKey,
                    MethodType.GetBySecondaryKey,
                    MethodType.GetByTextIdentifier,
                    MethodType.GetForeignKeys,
                    MethodType.GetSetByForeignKey,
                    MethodType.GetSetByRelation
                };
            }
        }

        public virtual bool IsEnabled
        {
            get
            {
                // A project-derived entity takes its base entity's resolved IsEnabled as the
                // default, so enabling a base entity enables derived ones unless they override it.
                bool defaultEnabled = this.BaseConfiguration != null ? this.BaseConfiguration.IsEnabled : _defaultEnabled;
                return IsBoolTrue("enabled", defaultEnabled);
            }
        }

        public virtual bool IsSetEnabled
        {
            get
            {
                // Only entities consult setEnabled, defaulting to their own IsEnabled; the base
                // entity's setEnabled is not inherited here.
                if (_node is Entity)
                    return IsBoolTrue("setEnabled", this.IsEnabled);
                return this.IsEnabled;
            }
        }

        public virtual bool IsLegacySetEnabledCheck
        {
            get { return false; }
        }

        public virtual SimpleCacheConfiguration BaseConfiguration
        {
            get
            {
                // Built with the same default flag, so the base chain resolves the same way as the
                // derived entity.
                if (_baseConfiguration == null)
                {
                    Entity entity = _node as Entity;
                    if (entity != null && entity.IsProjectDerived)
                        _baseConfiguration = new SimpleCacheConfiguration(entity.BaseEntity, _defaultEnabled);
                }
                return _baseConfiguration;
            }
        }

        public virtual bool IsBaseEnabled
        {
            get
            {
                // False when the node is not a project-derived entity.
                if (this.BaseConfiguration == null)
                    return false;
                return this.BaseConfiguration.IsEnabled;
            }
        }

        public virtual bool IsBaseSetEnabled
        {
            get
            {
                if (this.BaseConfiguration == null)
                    return false;
                return this.BaseConfiguration.IsSetEnabled;
            }
        }

        public virtual string TypeName
        {
            get
            {
                string typeName;

                // The default manager type depends on whether the project has the localization
                // pattern; it is then overridden by the project, parent-entity and node typeName
                // attributes, in that order.
                typeName = HasLocalizationPattern() ?
                    typeof(LocaleCacheManager).AssemblyQualifiedName :
                    typeof(SimpleCacheManager).AssemblyQualifiedName;

                if (!(_node is Project))
                {
                    Project project = _node.Project;
                    if (project != null)
                    {
                        typeName = project.Element.GetAttribute("typeName", Constants.CacheProducerNamespaceUri, typeName);
                    }

                    Entity entity = Node.GetParentNode<Entity>(_node);
                    if (entity != null)
                    {
                        typeName = entity.Element.GetAttribute("typeName", Constants.CacheProducerNamespaceUri, typeName);
                    }
                }

                return _node.Element.GetAttribute("typeName", Constants.CacheProducerNamespaceUri, typeName);
            }
        }

        public string BuildCacheKeyMethod
        {
            get
            {
                // Starts null, so the result stays null unless some level sets
                // buildCacheKeyMethod.
                string buildCacheKeyMethod = null;

                if (!(_node is Project))
                {
                    Project project = _node.Project;
                    if (project != null)
                    {
                        buildCacheKeyMethod = project.Element.GetAttribute(
                            "buildCacheKeyMethod",
                            Constants.CacheProducerNamespaceUri,
                            buildCacheKeyMethod);
                    }

                    Entity entity = Node.GetParentNode<Entity>(_node);
                    if (entity != null)
                    {
                        buildCacheKeyMethod = entity.Element.GetAttribute(
                            "buildCacheKeyMethod",
                            Constants.CacheProducerNamespaceUri,
                            buildCacheKeyMethod);
                    }
                }

                return _node.Element.GetAttribute("buildCacheKeyMethod", Constants.CacheProducerNamespaceUri, buildCacheKeyMethod);
            }
        }

        public virtual string AssemblyPath
        {
            get
            {
                // Uses the fully resolved TypeName, so any typeName override also changes the
                // assembly path lookup.
                return CacheConfiguration.GetAssemblyPath(_node.Element, this.TypeName);
            }
        }
    }
}
