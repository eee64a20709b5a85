/*
 * Extends BindingList with in-place sorting, range helpers, cloning, sorted copies and typed-list
 * metadata for data binding. Each sort path reorders only when the wrapped Items store is a
 * List<T>; with any other store it just records the settings and marks the list sorted. After a
 * real sort it raises one Reset notification if list-change events are on, so bound views reload.
 * Removal first raises a custom notification, code 8, while the item is still present, and
 * SortableBindingCollection uses it to detach handlers. Derived types change the concrete type of
 * clones and sorted copies by overriding CreateNew.
 */
namespace GalreTo.Runtime.Utilities


{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Diagnostics;
	using GalreTo.Runtime.Resources;


	/// <summary>
	/// A BindingList that can be sorted.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{ToString(\"Item[]\", null)}")]
	public class SortableBindingList<T> : BindingList<T>, ITypedList, ICloneable, IFormattable, ISortableList<T>
	{
		/// <summary>
		/// Represents a custom ListChangedType value (8) raised before an item is removed.
		/// </summary>
		public const int ListChangedTypeDeleting = 8;

		/// <summary>
		/// Reported through IsSortedCore; set by every sort path, even when nothing was reordered,
		/// and cleared only by RemoveSortCore.
		/// </summary>
		private bool _isSorted = false;

		/// <summary>
		/// Holds the last property name and direction used; a comparer sort updates only the
		/// direction, and a Comparison sort updates neither.
		/// </summary>
		private string _sortProperty;
		private ListSortDirection _sortDirection;

		public SortableBindingList()
			: base()
		{

		}

		public SortableBindingList(IList<T> list)
			: base(list)
		{

		}

		/// <summary>
		/// Builds a SortableBindingList of the given element type by reflection, whatever T is;
		/// passing typeof(int) gives a SortableBindingList&lt;int&gt;.
		/// </summary>
		public static IBindingList CreateInstance(System.Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			Type baseType = typeof(SortableBindingList<>).MakeGenericType(type);
			return (IBindingList)Activator.CreateInstance(baseType);
		}

		public static IBindingList CreateInstance()
		{
			return SortableBindingList<T>.CreateInstance(typeof(T));
		}

		/// <summary>
		/// The property name applied to sort.
		/// </summary>
		public virtual string SortProperty
		{
			get
			{
				return this._sortProperty;
			}
		}

		/// <summary>
		/// The sort direction.
		/// </summary>
		public virtual ListSortDirection SortDirection
		{
			get
			{
				return this._sortDirection;
			}
		}

		/// <summary>
		/// Sorts the items if the underlying list is a System.Collections.Generic.List.
		/// Otherwise only marks the list as sorted.
		/// </summary>
		public void Sort()
		{
			this.Sort((string)null, ListSortDirection.Ascending);
		}

		/// <summary>
		/// Sorts the items with the given comparer if the underlying list is a System.Collections.Generic.List.
		/// Otherwise only marks the list as sorted.
		/// </summary>
		/// <param name="comparer">The comparer to use.</param>
		public void Sort(IComparer<T> comparer)
		{
			this.Sort(comparer, ListSortDirection.Ascending);
		}

		public void Sort(IComparer<T> comparer, ListSortDirection direction)
		{
			this.Sort(0, this.Count, comparer, direction);
		}

		public void Sort(int index, int count, IComparer<T> comparer)
		{
			this.Sort(index, count, comparer, ListSortDirection.Ascending);
		}

		/// <summary>
		/// A null comparer falls back to a property sort with no property name over the whole list,
		/// and index and count are then not used.
		/// </summary>
		public virtual void Sort(int index, int count, IComparer<T> comparer, ListSortDirection direction)
		{
			if (comparer == null)
			{
				this.Sort((string)null, direction);
				return;
			}

			this._sortDirection = direction;

			// Items is the list BindingList wraps; a list passed to the constructor that is not a
			// List<T>, such as an array, is not reordered here.
			List<T> itemsAsList = this.Items as List<T>;

			if (itemsAsList == null)
			{
				this._isSorted = true;
				return;
			}

			// Only the range from index for count items is reordered, but the notification below
			// still resets the whole list.
			itemsAsList.Sort(index, count, comparer);
			this._isSorted = true;

			if (this.RaiseListChangedEvents)
			{
				// Regardless, we always need to ensure everything is aware
				// of the sorted list.
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		/// <summary>
		/// Leaves SortProperty and SortDirection unchanged, so they may describe an earlier sort.
		/// </summary>
		public virtual void Sort(Comparison<T> comparison)
		{
			if (comparison == null)
			{
				throw new ArgumentNullException("comparison");
			}

			List<T> itemsAsList = this.Items as List<T>;

			if (itemsAsList == null)
			{
				this._isSorted = true;
				return;
			}

			itemsAsList.Sort(comparison);
			this._isSorted = true;

			if (this.RaiseListChangedEvents)
			{
				// Regardless, we always need to ensure everything is aware
				// of the sorted list.
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		/// <summary>
		/// Passed to DataBinderComparer on property sorts; null unless set.
		/// </summary>
		public virtual StringComparison? SortFallbackComparison
		{
			get;
			set;
		}

		public void Sort(string property)
		{
			Sort(property, ListSortDirection.Ascending);
		}

		public virtual void Sort(string property, ListSortDirection direction)
		{
			this.ApplySortCore(property, direction, this.SortFallbackComparison);
		}

		protected override bool SupportsSortingCore
		{
			get
			{
				return true;
			}
		}

		protected override ListSortDirection SortDirectionCore
		{
			get
			{
				return this.SortDirection;
			}
		}

		/// <summary>
		/// Reached through IBindingList.ApplySort from binding; a null descriptor becomes a null
		/// property name.
		/// </summary>
		protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
		{
			this.ApplySortCore(property != null ? property.Name : null, direction, this.SortFallbackComparison);
		}

		/// <summary>
		/// Records name and direction before sorting, so SortProperty and SortDirection report them
		/// even when the store is not reordered.
		/// </summary>
		protected virtual void ApplySortCore(string property, ListSortDirection direction, StringComparison? fallbackComparison)
		{
			this._sortDirection = direction;
			this._sortProperty = property;

			List<T> itemsAsList = this.Items as List<T>;

			if (itemsAsList == null)
			{
				this._isSorted = true;
				return;
			}

			DataBinderComparer<T> comparer = new DataBinderComparer<T>(this._sortProperty, this._sortDirection);
			comparer.FallbackComparison = fallbackComparison;
			itemsAsList.Sort(comparer);
			this._isSorted = true;

			if (this.RaiseListChangedEvents)
			{
				// Regardless, we always need to ensure everything is aware
				// of the sorted list.
				this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		/// <summary>
		/// The deleting notification goes out first, so handlers still see the item at index; then
		/// the base removes it and raises ItemDeleted.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			// Raise a deleting notification before the item is removed.
			bool removeAfterRaise = index >= 0 && index < this.Count;

			// With events turned off, no deleting notification is sent and the item is removed
			// directly.
			if (this.RaiseListChangedEvents)
			{
				this.OnListChanged(new ListChangedEventArgs((ListChangedType)ListChangedTypeDeleting, index));

				// If a handler removed an item so that index is now past the end, removal is
				// skipped instead of failing. Example: Count 3, RemoveItem(2), a handler removes
				// one item, Count becomes 2, and the method returns.
				if (removeAfterRaise && index >= this.Count)
				{
					// eg. called twice
					return;
				}
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Returns default(T) instead of throwing when the list is empty; First below does the
		/// same.
		/// </summary>
		public T Last
		{
			get
			{
				if (this.Count == 0)
					return default(T);
				return this[this.Count - 1];
			}
		}

		public T First
		{
			get
			{
				if (this.Count == 0)
					return default(T);
				return this[0];
			}
		}

		protected override bool IsSortedCore
		{
			get
			{
				return this._isSorted;
			}
		}

		protected override void RemoveSortCore()
		{
			this._isSorted = false;
		}

		/// <summary>
		/// With no accessors, returns the browsable properties of T; otherwise it returns the item
		/// properties of the type reached by the first accessor's property, for nested binding.
		/// </summary>
		protected virtual PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			PropertyDescriptorCollection result;
			if (listAccessors == null)
			{
				result = TypeDescriptor.GetProperties(typeof(T), new Attribute[]
					{
						new BrowsableAttribute(true)
					});
			}
			else
			{
				result = ListBindingHelper.GetListItemProperties(listAccessors[0].PropertyType);
			}
			return result;
		}

		PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return this.GetItemProperties(listAccessors);
		}

		protected virtual string GetListName(PropertyDescriptor[] listAccessors)
		{
			return typeof(T).Name;
		}

		string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
		{
			return this.GetListName(listAccessors);
		}

		/// <summary>
		/// A null sequence is ignored; each element goes through Add, so derived insert rules and
		/// notifications apply to every item.
		/// </summary>
		public virtual void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
				return;
			foreach (T value in collection)
			{
				Add(value);
			}
		}

		/// <summary>
		/// Each element is removed by equality, and ones not present are skipped.
		/// </summary>
		public virtual void RemoveRange(IEnumerable<T> collection)
		{
			if (collection == null)
				return;

			foreach (T value in collection)
			{
				this.Remove(value);
			}
		}

		public SortableBindingList<T> Clone()
		{
			return Clone(false);
		}

		/// <summary>
		/// A shallow clone shares the same element objects; a deep clone calls Clone on each and
		/// fails before copying anything when T is not ICloneable.
		/// </summary>
		public virtual SortableBindingList<T> Clone(bool deep)
		{
			if (deep && !typeof(ICloneable).IsAssignableFrom(typeof(T)))
				throw new InvalidOperationException(SR.GetString("notICloneable"));
			SortableBindingList<T> cloned = CreateNew();
			foreach (T value in this)
			{
				if (deep)
				{
					ICloneable vc = (ICloneable)value;
					T vc2 = (T)vc.Clone();
					cloned.Add(vc2);
				}
				else
				{
					cloned.Add(value);
				}
			}

			return cloned;
		}

		object ICloneable.Clone()
		{
			return Clone(false);
		}

		/// <summary>
		/// Override to make Clone and ToSortedList return a derived type.
		/// </summary>
		protected virtual SortableBindingList<T> CreateNew()
		{
			return new SortableBindingList<T>();
		}

		/// <summary>
		/// Every ToSortedList overload copies into a new list from CreateNew and sorts the copy,
		/// leaving this list's order unchanged.
		/// </summary>
		public virtual SortableBindingList<T> ToSortedList()
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort();
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(string property, ListSortDirection direction)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(property, direction);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(string property)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(property);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(Comparison<T> comparison)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(comparison);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(IComparer<T> comparer)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(comparer);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(IComparer<T> comparer, ListSortDirection direction)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(comparer, direction);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(int index, int count, IComparer<T> comparer)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(index, count, comparer);
			return cloned;
		}

		public virtual SortableBindingList<T> ToSortedList(int index, int count, IComparer<T> comparer, ListSortDirection direction)
		{
			SortableBindingList<T> cloned = CreateNew();
			cloned.AddRange(this);
			cloned.Sort(index, count, comparer, direction);
			return cloned;
		}

		/// <summary>
		/// The array is a snapshot; later changes to the list do not touch it.
		/// </summary>
		public T[] ToArray()
		{
			T[] array = new T[this.Count];
			CopyTo(array, 0);
			return array;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object 
		/// </returns>
		public override string ToString()
		{
			return "Count: " + Count;
		}

		public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			// Formatting is handed to ConvertUtilities.Format; the debugger display calls this
			// with the format "Item[]".
			return ConvertUtilities.Format(this, format, formatProvider);
		}

	}
}
