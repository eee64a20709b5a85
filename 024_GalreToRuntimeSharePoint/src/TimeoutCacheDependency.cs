using System;
using System.Web;
using System.Web.Caching;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Represents a timeout cache dependency.
    /// </summary>
    public class TimeoutCacheDependency : CacheDependency
    {
        private string _id;
        private bool _noExpiration;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeoutCacheDependency"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="noExpiration">if set to <c>true</c> no expiration.</param>
        public TimeoutCacheDependency(string id, bool noExpiration)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            this._id = id;
            this._noExpiration = noExpiration;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has no expiration.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has no expiration; otherwise, <c>false</c>.
        /// </value>
        public bool NoExpiration
        {
            get
            {
                return this._noExpiration;
            }
        }

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        protected internal virtual void Invalidate()
        {
            // A dependency marked with no expiration ignores invalidation, so its cache entry
            // outlives the timer.
            if (this._noExpiration)
            {
                return;
            }
            // Signals ASP.NET that the dependency changed, which removes the cache entry tied to
            // it.
            NotifyDependencyChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a unique identifier for a <see cref="T:System.Web.Caching.CacheDependency"/> object.
        /// </summary>
        /// <returns>The unique identifier for a <see cref="T:System.Web.Caching.CacheDependency"/> object.</returns>
        public override string GetUniqueID()
        {
            // The id is the cache key, "<storage key>$<key>" when created by
            // TimeoutCacheManager.Add.
            return this._id;
        }
    }
}
