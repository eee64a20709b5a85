/*
 * Keeps values in the ASP.NET cache under the key "<part StorageKey>$<key>", each with a
 * TimeoutCacheDependency that is also registered in _dependencies. A timer fires every
 * CacheTimerTimeout and invalidates every registered dependency at once, which makes the cache
 * drop all entries added since the previous tick. An entry therefore lives at most until the next
 * tick, not for a fixed time after it was added. The timer is created stopped, so nothing expires
 * until Start is called; Stop pauses it. Add, Get and Remove go through HttpContext.Current, so
 * they need a current request; the timer path does not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Caching;
using System.Web;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Represents a timeout cache manager.
    /// </summary>
    public sealed class TimeoutCacheManager
    {
        /// <summary>
        /// Static, so the one lock is shared by every manager instance.
        /// </summary>
        private static object _syncObject;

        private Timer _timer;
        private GalreToProjectDescriptor _project;
        private Dictionary<string, TimeoutCacheDependency> _dependencies = new Dictionary<string, TimeoutCacheDependency>();

        internal TimeoutCacheManager(GalreToProjectDescriptor project)
        {
            this._project = project;
            // Infinite due time and period leave the timer disabled until Start.
            this._timer = new Timer(new TimerCallback(this.TimerCallback), null, Timeout.Infinite, Timeout.Infinite);
        }

        private static object SyncObject
        {
            get
            {
                // Lazy creation without a lock: several threads may each build an object, but
                // CompareExchange keeps only the first one stored, so all callers lock on the same
                // instance.
                if (_syncObject == null)
                {
                    object value = new object();
                    Interlocked.CompareExchange(ref _syncObject, value, null);
                }
                return _syncObject;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // The same value is used as the first delay and the repeat period, so ticks are evenly
            // spaced from the moment Start is called.
            return this._timer.Change(this._project.Configuration.CacheTimerTimeout, this._project.Configuration.CacheTimerTimeout);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            return this._timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Removes all dependencies.
        /// </summary>
        /// <param name="invalidate">if set to <c>true</c> [invalidate].</param>
        public void RemoveAllDependencies(bool invalidate)
        {
            // Called with true by each timer tick; with false it forgets every registration
            // without invalidating, and those cache entries are then no longer evicted by the
            // timer.
            Dictionary<string, TimeoutCacheDependency> deps;
            Monitor.Enter(SyncObject);
            try
            {
                // A new dictionary replaces the old one rather than clearing it; with invalidate
                // false it stays empty.
                deps = new Dictionary<string, TimeoutCacheDependency>();
                if (invalidate)
                {
                    foreach (KeyValuePair<string, TimeoutCacheDependency> kvp in this._dependencies)
                    {
                        try
                        {
                            // Invalidate raises the dependency's change notification, which makes
                            // the cache evict the entry tied to it.
                            kvp.Value.Invalidate();
                        }
                        catch
                        {
                            // A dependency whose invalidation threw is kept, so the next tick
                            // tries again.
                            deps[kvp.Key] = kvp.Value;
                        }
                    }
                }
                this._dependencies = deps;
            }
            finally
            {
                Monitor.Exit(SyncObject);
            }
            
        }

        /// <summary>
        /// Gets the specified part.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="part">The part.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public T Get<T>(EntityPart part, string key, T defaultValue)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // The key is built the same way as in Add; for StorageKey "k" and key "x" it is "k$x".
            object value = HttpContext.Current.Cache.Get(part.StorageKey + "$" + key);
            if (value == null)
            {
                // A missing or evicted entry yields defaultValue.
                return defaultValue;
            }
            return ConvertUtilities.ChangeType(value, defaultValue);
        }

        /// <summary>
        /// Gets the specified part.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public object Get(EntityPart part, string key)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            return HttpContext.Current.Cache.Get(part.StorageKey + "$" + key);
        }

        /// <summary>
        /// Removes the specified part.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="key">The key.</param>
        public void Remove(EntityPart part, string key)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Only the cache entry goes; its dependency stays registered until the next tick or a
            // RemoveDependency call.
            HttpContext.Current.Cache.Remove(part.StorageKey + "$" + key);
        }

        /// <summary>
        /// Addds the specified part.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(EntityPart part, string key, object value)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // This dependency is registered through AddDependency, so the timer
            // invalidates it.
            TimeoutCacheDependency dependency = new TimeoutCacheDependency(part.StorageKey + "$" + key, false);
            // Insert replaces any entry with the same key, and AddDependency then overwrites the
            // registration under the same id, so only the newest dependency is tracked.
            HttpContext.Current.Cache.Insert(part.StorageKey + "$" + key, value, dependency);
            this.AddDependency(dependency);
        }

        /// <summary>
        /// Adds the dependency.
        /// </summary>
        /// <param name="dependency">The dependency.</param>
        public void AddDependency(TimeoutCacheDependency dependency)
        {
            if (dependency == null)
            {
                throw new ArgumentNullException("dependency");
            }
            
            string id = dependency.GetUniqueID();
            if (id == null)
            {
                throw new ArgumentException(null, "dependency");
            }
            // A no-expiration dependency ignores Invalidate, so the timer could never evict its
            // entry; such dependencies are refused.
            if (dependency.NoExpiration)
            {
                throw new ArgumentException(null, "dependency");
            }
            
            Monitor.Enter(SyncObject);
            try
            {
                // The indexer replaces an existing registration with the same id instead of
                // throwing.
                this._dependencies[id] = dependency;
            }
            finally
            {
                Monitor.Exit(SyncObject);
            }
        }

        /// <summary>
        /// Removes the dependency.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveDependency(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            Monitor.Enter(SyncObject);
            try
            {
                // Removing an unknown id does nothing.
                this._dependencies.Remove(id);
            }
            finally
            {
                Monitor.Exit(SyncObject);
            }
        }

        /// <summary>
        /// Removes the dependency.
        /// </summary>
        /// <param name="dependency">The dependency.</param>
        public void RemoveDependency(TimeoutCacheDependency dependency)
        {
            if (dependency == null)
            {
                throw new ArgumentNullException("dependency");
            }
            
            string id = dependency.GetUniqueID();
            if (id == null)
            {
                throw new ArgumentException(null, "dependency");
            }

            Monitor.Enter(SyncObject);
            try
            {
                this._dependencies.Remove(id);
            }
            finally
            {
                Monitor.Exit(SyncObject);
            }
        }

        private void TimerCallback(object state)
        {
            // Runs on a thread-pool thread; it uses only the lock and the dependency list, not the
            // request context.
            this.RemoveAllDependencies(true);
        }
    }
}
