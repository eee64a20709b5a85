using System.Collections.Generic;

using GalreTo.Model.Code;

namespace GalreTo.Producers.Cache
{
    /// <summary>
    /// Represents a cache configuration.
    /// </summary>
    public interface ICacheConfiguration
    {
        /// <summary>
        /// Returns true if the cache is enabled; otherwise, false.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Returns true if the cache is set is enabled; otherwise, false.
        /// </summary>
        bool IsSetEnabled { get; }

        bool IsLegacySetEnabledCheck { get; }

        /// <summary>
        /// In SimpleCacheConfiguration, false when there is no base configuration.
        /// </summary>
        bool IsBaseEnabled { get; }

        bool IsBaseSetEnabled { get; }

        string TypeName { get; }

        /// <summary>
        /// May be null when no level sets it.
        /// </summary>
        string BuildCacheKeyMethod { get; }

        /// <summary>
        /// Get the cache manager assembly path.
        /// </summary>
        string AssemblyPath { get; }

        /// <summary>
        /// Method kinds eligible for caching; the default list holds only read methods.
        /// </summary>
        IEnumerable<MethodType> AllowedMethodTypes { get; }
    }
}
