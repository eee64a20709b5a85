using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace GalreTo.Runtime.ServiceModel
{
    /// <summary>
    /// Base of the generated service proxy sets: an observable, optionally paged list of proxy
    /// entities that can hand its pending changes to a save and commit them afterwards.
    /// </summary>
    /// <typeparam name="T">Type of the proxy entities.</typeparam>
    public class GalreToEntityList<T> : GalreToObservableList<T> where T : new()
    {
        public GalreToEntityList()
        {
        }

        public GalreToEntityList(string contextName, IChannel channel, string pageMethodName, PageOptions pageOptions, params object[] arguments)
            : base(contextName, channel, pageMethodName, pageOptions, arguments)
        {
        }

        /// <summary>
        /// Adds to list the items a save must send: those whose state is not Unchanged (items
        /// without a state are always sent).
        /// </summary>
        public virtual void FindAllPending(GalreToObservableList<T> list)
        {
            FindAll(list, item =>
            {
                GalreTo.Runtime.IGalreToEntity entity = item as GalreTo.Runtime.IGalreToEntity;
                return entity == null || entity.EntityState != GalreToEntityState.Unchanged;
            });
        }

        /// <summary>
        /// Called once the pending items are saved: deleted items leave the list, the others
        /// become Unchanged.
        /// </summary>
        public virtual void Commit()
        {
            foreach (T item in ToArray())
            {
                GalreTo.Runtime.IGalreToEntity entity = item as GalreTo.Runtime.IGalreToEntity;
                if (entity == null)
                    continue;

                if (entity.EntityState == GalreToEntityState.ToBeDeleted || entity.EntityState == GalreToEntityState.Deleted)
                {
                    Remove(item);
                }
                else
                {
                    entity.EntityState = GalreToEntityState.Unchanged;
                }
            }
        }
    }

    /// <summary>
    /// Base of the generated service proxy sets whose entity has a collection key: the list
    /// also finds its items by key.
    /// </summary>
    /// <typeparam name="TKey">Type of the collection key.</typeparam>
    /// <typeparam name="T">Type of the proxy entities.</typeparam>
    public class GalreToEntityCollection<TKey, T> : GalreToEntityList<T> where T : new()
    {
        private readonly Dictionary<TKey, T> _table = new Dictionary<TKey, T>();

        public GalreToEntityCollection()
        {
        }

        public GalreToEntityCollection(string contextName, IChannel channel, string pageMethodName, PageOptions pageOptions, params object[] arguments)
            : base(contextName, channel, pageMethodName, pageOptions, arguments)
        {
        }

        /// <summary>
        /// Gets the item of a key, or the default value when no item has it.
        /// </summary>
        public virtual T this[TKey key]
        {
            get
            {
                T item;
                _table.TryGetValue(key, out item);
                return item;
            }
        }

        protected virtual void Add(TKey key, T item)
        {
            _table.Add(key, item);
            base.Add(item);
        }

        protected virtual void Insert(int index, TKey key, T item)
        {
            _table.Add(key, item);
            base.Insert(index, item);
        }

        public virtual bool Remove(TKey key)
        {
            T item;
            if (!_table.TryGetValue(key, out item))
                return false;

            _table.Remove(key);
            return base.Remove(item);
        }

        public override bool Remove(T item)
        {
            foreach (KeyValuePair<TKey, T> entry in _table)
            {
                if (EqualityComparer<T>.Default.Equals(entry.Value, item))
                {
                    _table.Remove(entry.Key);
                    break;
                }
            }
            return base.Remove(item);
        }

        public override void Clear()
        {
            _table.Clear();
            base.Clear();
        }
    }
}
