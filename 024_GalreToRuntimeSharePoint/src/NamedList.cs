using System;
using System.Collections.Generic;
using System.Text;

using Resources = GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// A read-only name lookup over the items; the supplied list is used as it is when it is a
    /// List&lt;T&gt;, so later changes to it show here.
    /// </summary>
    public sealed class NamedList<T> where T : INamed
    {
        private List<T> _named;
        private INamed _owner;

        internal NamedList(INamed owner, IEnumerable<T> named)
        {
            this._owner = owner;

            if (named == null)
            {
                this._named = new List<T>();
            }
            else
            {
                this._named = named as List<T>;
                if (this._named == null)
                    this._named = new List<T>(named);
            }
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first match; a missing name throws
        /// instead of returning default(T).
        /// </summary>
        public T this[string name]
        {
            get
            {
                foreach (T t in this._named)
                {
                    if (string.Compare(t.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return t;
                }
                // The message uses the owner's name, so a null owner turns this into a
                // NullReferenceException.
                throw new GalreToRuntimeSharePointException(Resources.SR.GetString("namedObjectNotFound", typeof(T).FullName, _owner.Name, name));
            }
        }
    }
}
