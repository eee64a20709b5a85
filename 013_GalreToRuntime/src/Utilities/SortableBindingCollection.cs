/*
 * Keeps a sortable binding list of keyed items and, beside it, a dictionary from each item's key
 * to the item, so lookups by key need no list scan. Every insert, replace and remove override
 * updates the dictionary along with the list. KeyChanged handlers are attached when the ItemAdded
 * or ItemChanged notifications arrive and detached on the deleting notification, so the dictionary
 * can follow an item whose key changes while it is held. String keys default to case-insensitive
 * matching under the current culture, and other key types use default equality unless a comparer
 * is given.
 */
namespace GalreTo.Runtime.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Threading;
	using GalreTo.Runtime.Resources;

	/// <summary>
	/// Additionally requires "IKeyable&lt;Tk&gt;" as a type parameter rather than "Te".
	/// Te must implement IKeyable&lt;Tk&gt; explicitly.
	/// Implements operational model for a collection class
	/// with a 1:1 key-to-value mapping.  Extends BindingList
	/// and maintains an additional hotlist indexed on the element's key.
	/// Keys are considered case-sensitive (except when Tk is string, in which case two keys that differ only by case are considered as the SAME key). For other behaviors, pass a key comparer.
	/// Since Tk is probably a reference type, please ensure that Te changes its key only if the item has not been included in the collection.
	/// </summary>
	/// <typeparam name="Te">the type of the objects in the collection</typeparam>
	/// <typeparam name="Tk">the type of the object that is used as the key</typeparam>
	[Serializable]
	public abstract class SortableBindingCollection<Te, Tk> : SortableBindingList<Te> where Te : IKeyable<Tk>
	{
		/// <summary>
		/// Maps each held item's current key to that item; the list and this map are updated
		/// together by every mutating override below.
		/// </summary>
		private Dictionary<Tk, Te> _dictionary;

		protected abstract SortableBindingCollection<Te, Tk> CloneEmptyCollection();

		/// <summary>
		/// Calls to this method are kept only when the DEBUG_SBC symbol is defined where the call
		/// is compiled; otherwise they are dropped.
		/// </summary>
		[Conditional("DEBUG_SBC")]
		private void Trace(string text)
		{
			string kind = null;

			if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
			{
				System.Diagnostics.Trace.WriteLine(text, this.GetType().Name + "/" + kind + "/" + Thread.CurrentThread.Name + "/" + this.GetHashCode());
			}
			else
			{
				System.Diagnostics.Trace.WriteLine(text, this.GetType().Name + "/" + kind + "/" + Thread.CurrentThread.ManagedThreadId + "/" + this.GetHashCode());
			}
		}

		/// <summary>
		/// Exposes the live key map itself, so a subclass that edits it must keep it matching the
		/// list.
		/// </summary>
		protected IDictionary<Tk, Te> Dictionary
		{
			get
			{
				return this._dictionary;
			}
		}

		public SortableBindingCollection()
			: this((IEqualityComparer<Tk>)null)
		{
		}

		/// <summary>
		/// Defaults to true: inserting an item whose key is already held replaces the old item
		/// instead of throwing.
		/// </summary>
		private bool _allowReplaceOnInsert = true;

		public SortableBindingCollection(IEqualityComparer<Tk> keyComparer)
		{
			if (keyComparer == null)
			{
				// Example: with no comparer and Tk string, "Abc" and "ABC" hit the same entry, so
				// adding the second replaces the first, or throws when replacing is off.
				if (typeof(Tk) == typeof(String))
				{
					keyComparer = (IEqualityComparer<Tk>)StringComparer.CurrentCultureIgnoreCase; // case insensitive !
				}
				else
				{
					keyComparer = EqualityComparer<Tk>.Default;
				}
			}

			this._dictionary = new Dictionary<Tk, Te>(keyComparer);
		}

		public SortableBindingCollection(IList<Te> list)
			: this(list, (IEqualityComparer<Tk>)null)
		{

		}

		public SortableBindingCollection(IList<Te> list, IEqualityComparer<Tk> keyComparer)
			: base(list)
		{
			if (keyComparer == null)
			{
				if (typeof(Tk) == typeof(String))
				{
					keyComparer = (IEqualityComparer<Tk>)StringComparer.CurrentCultureIgnoreCase; // case insensitive !
				}
				else
				{
					keyComparer = EqualityComparer<Tk>.Default;
				}
			}

			// Sizes the map for the incoming list; a null list gives an empty collection.
			int capacity = list != null ? list.Count : 0;

			this._dictionary = new Dictionary<Tk, Te>(capacity, keyComparer);

			if (list != null)
			{
				foreach (Te item in list)
				{
					// Items with a null key stay in the list but get no map entry; when two items
					// share a key, the later one owns the entry and both stay in the list.
					if (item != null && item.Key != null)
					{
						this._dictionary[item.Key] = item;
						// Subscribed here directly because wrapping an existing list raises no
						// ItemAdded notifications for OnListChanged to handle.
						item.KeyChanged += OnNodeKeyChanged;
					}
				}
			}
		}

		/// <summary>
		/// Clears the map first so it never holds items the list has dropped.
		/// </summary>
		protected override void ClearItems()
		{
			this._dictionary.Clear();
			base.ClearItems();
		}

		protected virtual bool AllowReplaceOnInsert
		{
			get
			{
				return this._allowReplaceOnInsert;
			}
			set
			{
				this._allowReplaceOnInsert = value;
			}
		}

		protected override void InsertItem(int index, Te item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			Tk key = item.Key;
			if (key == null)
			{
				throw new ArgumentException(SR.GetString("noKey", item.GetType().FullName), "item");
			}

			Te oldValue;

			// For a key already held, the index argument is ignored and the new item takes the old
			// item's position. Example: list [a, b], inserting b2 with b's key at 0 gives [a, b2].
			if (this._dictionary.TryGetValue(key, out oldValue))
			{
				if (!AllowReplaceOnInsert)
				{
					throw new ArgumentException(GalreToRuntimeException.GetUserMessage(null, UserExceptionType.ItemAlreadyAdded, key), "item");
				}

				int i = this.IndexOf(oldValue); // index !
				if (i < 0)
				{
					throw new ArgumentException(SR.GetString("keyMatchError", item.GetType().FullName, key), "item");
				}
				// Detaches the old item; the ItemChanged raised by base.SetItem makes
				// OnListChanged attach the new one.
				oldValue.KeyChanged -= OnNodeKeyChanged;
				this._dictionary[key] = item;
				base.SetItem(i, item); // update
				return;
			}

			// The lookup above has already sent duplicates down the replace path, so Add sees a
			// new key here.
			this._dictionary.Add(key, item);

			base.InsertItem(index, item);
		}

		/// <summary>
		/// The old item's handler and map entry are removed, then the new item is mapped under its
		/// own key.
		/// </summary>
		protected override void SetItem(int index, Te item)
		{
			Tk key = item.Key;

			Te old = this[index];
			if (old != null)
			{
				old.KeyChanged -= OnNodeKeyChanged;
				if (old.Key != null)
				{
					this._dictionary.Remove(old.Key);
				}
			}

			this._dictionary[key] = item;
			base.SetItem(index, item);
		}

		/// <summary>
		/// An index at or past Count is ignored silently rather than throwing.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			if (index >= this.Count)
			{
				return;
			}

			Te oldValue = this[index];

			if (oldValue != null)
			{
				// Captures the key before removal; base.RemoveItem raises the deleting
				// notification, which detaches KeyChanged.
				Tk key = oldValue.Key;

				base.RemoveItem(index);

				if (key != null)
				{
					// If the captured key is no longer in the map, it retries with the item's
					// current key.
					if (!this._dictionary.Remove(key))
					{
						// key may have been changed
						key = oldValue.Key;
						if (key != null)
						{
							this._dictionary.Remove(key);
						}
					}
				}
			}
		}

		/// <summary>
		/// A key not in the map is a no-op; otherwise removal goes through Remove and RemoveItem,
		/// so the map is updated too.
		/// </summary>
		public virtual void RemoveKey(Tk key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			Te item;
			if (this._dictionary.TryGetValue(key, out item))
				Remove(item);
		}

		/// <summary>
		/// Finds the item by list equality, not by key; an item not in the list leaves the
		/// collection unchanged.
		/// </summary>
		public virtual void Remove(Te item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			int index = this.IndexOf(item);

			if (index >= 0)
			{
				this.RemoveItem(index);
			}
		}

		public virtual bool ContainsKey(Tk key)
		{
			if (key == null)
				return false;
			return this._dictionary.ContainsKey(key);
		}

		/// <summary>
		/// Gets the item from the map, then scans the list for its position; returns -1 for a null
		/// or unknown key.
		/// </summary>
		public virtual int IndexOf(Tk key)
		{
			if (key == null)
				return -1;
			Te result;
			if (this._dictionary.TryGetValue(key, out result))
				return IndexOf(result);
			return -1;
		}

		/// <summary>
		/// Checks the list using item equality, not the key map.
		/// </summary>
		public virtual bool ContainsValue(Te item)
		{
			return base.Contains(item);
		}

		public virtual Te this[Tk key]
		{
			get
			{
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}

				Te node;

				if (this._dictionary.TryGetValue(key, out node))
				{
					return node;
				}

				// A missing key returns the default value instead of throwing.
				return default(Te);
			}
			set
			{
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}

				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				Te old;

				// For a held key, the value replaces the old item at its position. Otherwise it is
				// appended and mapped under value.Key, which need not equal key.
				if (this._dictionary.TryGetValue(key, out old))
				{
					int i = IndexOf(old);
					old.KeyChanged -= OnNodeKeyChanged;
					this._dictionary[key] = value;
					base.SetItem(i, value);
					return;
				}
				else
				{
					// InsertItem registers the key in the dictionary.
					Add(value);
				}
			}
		}

		/// <summary>
		/// KeyChanged is attached and detached here, after the base has raised the event, so
		/// handlers track what the list holds.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);

			if (ListChangedType.ItemAdded == e.ListChangedType)
			{
				int index = e.NewIndex;

				if (index >= 0 && index < this.Count)
				{
					Te item = this[index];
					item.KeyChanged += OnNodeKeyChanged;
				}
			}
			else if (ListChangedType.ItemChanged == e.ListChangedType)
			{
				int index = e.NewIndex;

				if (index >= 0 && index < this.Count)
				{
					Te item = this[index];
					// Detaching before attaching leaves an item that is reported as changed again
					// with a single subscription.
					item.KeyChanged -= OnNodeKeyChanged;
					item.KeyChanged += OnNodeKeyChanged;
				}
			}
			else if ((int)e.ListChangedType == SortableBindingList<Te>.ListChangedTypeDeleting)
			{
				// The custom deleting code arrives before removal, so the item is still at
				// NewIndex and can be detached.
				int index = e.NewIndex;

				if (index >= 0 && index < this.Count)
				{
					Te item = this[index];
					item.KeyChanged -= OnNodeKeyChanged;
				}
			}
		}

		/// <summary>
		/// Called when an item with "notnull" key changes its key.
		/// </summary>
		/// <param name="sender">The item whose key changed.</param>
		/// <param name="e">The key change data.</param>
		protected virtual void OnNodeKeyChanged(object sender, KeyChangedEventArgs<Tk> e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}

			Te oldValue;

			// Acts only when the map still holds the old key. Example: an item moves from key "a"
			// to "b": "b" is mapped to it, then "a" is removed; if "b" is already mapped, that
			// entry is kept and only "a" is dropped.
			if (!this._dictionary.TryGetValue(e.OldKey, out oldValue))
			{
				return;
			}

			// Senders that are not Te leave the map unchanged.
			if (sender != null && typeof(Te).IsAssignableFrom(sender.GetType()))
			{
				Te node = (Te)sender;

				if (node.Key != null && !this._dictionary.ContainsKey(node.Key))
				{
					this._dictionary.Add(node.Key, node);
				}

				if (e.OldKey != null)
				{
					this._dictionary.Remove(e.OldKey);
				}
			}
		}

		/// <summary>
		/// A deep clone checks that Te implements ICloneable before copying anything; each copy
		/// goes through InsertItem, so the clone builds its own key map and handlers.
		/// </summary>
		public override SortableBindingList<Te> Clone(bool deep)
		{
			if (deep && !typeof(ICloneable).IsAssignableFrom(typeof(Te)))
				throw new InvalidOperationException(SR.GetString("notICloneable"));
			SortableBindingCollection<Te, Tk> cloned = CloneEmptyCollection();
			foreach (Te value in this)
			{
				if (deep)
				{
					ICloneable vc = (ICloneable)value;
					Te vc2 = (Te)vc.Clone();
					cloned.Add(vc2);
				}
				else
				{
					cloned.Add(value);
				}
			}

			return cloned;
		}
	}
}
