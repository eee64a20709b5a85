using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Represents a collection of <see cref="EnumCulture"/> mappings.
	/// </summary>
	public class EnumCultureCollection : IEnumerable<EnumCulture>, IList
	{
		/// <summary>
		/// Set on the first call to MergeCurrentCulture, even when the mappings are empty, so later
		/// calls on this instance do nothing.
		/// </summary>
		private bool _merged;
		private List<EnumCulture> _list = new List<EnumCulture>();

		#region Ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumCultureCollection"/> class.
		/// </summary>
		public EnumCultureCollection()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies this instance to the specified collection.
		/// </summary>
		/// <param name="collection">The collection.</param>
		public void CopyTo(EnumCultureCollection collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			// Each copy is a new EnumCulture carrying only Name and Mappings; its culture and name
			// map are built again on first use.
			foreach (EnumCulture ec in this)
			{
				EnumCulture ec2 = new EnumCulture();
				ec2.Name = ec.Name;
				ec2.Mappings = ec.Mappings;
				collection.Add(ec2);
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)_list).CopyTo(array, index);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Gets the number of elements contained in the <see cref="EnumCultureCollection"/>.
		/// </summary>
		/// <value></value>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return ((ICollection)_list).IsSynchronized;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return ((ICollection)_list).SyncRoot;
			}
		}

		#endregion Properties

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<EnumCulture> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		#endregion IEnumerable Members

		#region IList Members

		/// <summary>
		/// Adds without the null check that the typed Add makes; a value that is not an EnumCulture
		/// throws on the cast.
		/// </summary>
		int IList.Add(object value)
		{
			_list.Add((EnumCulture)value);
			// The new item always sits at the end, so its index is Count - 1.
			return Count - 1;
		}

		/// <summary>
		/// Adds a new EnumCulture to this instance.
		/// </summary>
		/// <param name="EnumCulture"></param>
		public void Add(EnumCulture EnumCulture)
		{
			if (EnumCulture == null)
			{
				throw new ArgumentNullException(nameof(EnumCulture));
			}

			_list.Add(EnumCulture);
		}

		/// <summary>
		/// Removes all EnumCultures from the <see cref="EnumCultureCollection"/>.
		/// </summary>
		public void Clear()
		{
			_list.Clear();
		}

		bool IList.Contains(object value)
		{
			return Contains((EnumCulture)value);
		}

		/// <summary>
		/// Determines whether the <see cref="EnumCultureCollection"/> contains a specific EnumCulture.
		/// </summary>
		/// <param name="EnumCulture">The EnumCulture.</param>
		/// <returns>
		/// 	<c>true</c> if the <see cref="EnumCultureCollection"/> contains the specified EnumCulture; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(EnumCulture EnumCulture)
		{
			if (EnumCulture == null)
			{
				throw new ArgumentNullException(nameof(EnumCulture));
			}

			return _list.Contains(EnumCulture);
		}

		int IList.IndexOf(object value)
		{
			return IndexOf((EnumCulture)value);
		}

		/// <summary>
		/// Runs once per collection: the first call decides, and a second call with other mappings
		/// is ignored.
		/// </summary>
		internal void MergeCurrentCulture(string mappings)
		{
			if (_merged)
			{
				return;
			}

			_merged = true;

			// Blank or empty mappings leave the collection untouched, so declared cultures still
			// apply.
			mappings = ConvertUtilities.Nullify(mappings, true);
			if (mappings == null)
			{
				return;
			}

			// Find may return the entry of a parent culture, such as "fr" for "fr-CA"; that
			// entry's mappings are then replaced rather than a new "fr-CA" entry added.
			EnumCulture ec = Find(Thread.CurrentThread.CurrentUICulture);
			if (ec == null)
			{
				ec = new EnumCulture();
				ec.Name = Thread.CurrentThread.CurrentUICulture.Name;
				this.Add(ec);
			}

			// Overwrites any mappings declared for the entry found.
			ec.Mappings = mappings;
		}

		/// <summary>
		/// Looks for an entry whose culture name equals the given culture, then walks up the parent
		/// chain. The invariant culture never matches, so reaching it ends the search with null.
		/// </summary>
		internal EnumCulture Find(CultureInfo culture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException(nameof(culture));
			}

			if (culture.Equals(CultureInfo.InvariantCulture))
			{
				return null;
			}

			foreach (EnumCulture ec in _list)
			{
				if (ec.Culture.Name == culture.Name)
				{
					return ec;
				}
			}

			// The inequality guard stops the recursion on a culture that is its own parent.
			if (culture.Parent != null && culture.Parent != culture)
			{
				return Find(culture.Parent);
			}

			return null;
		}

		/// <summary>
		/// Determines the index of a specific EnumCulture in the <see cref="EnumCultureCollection"/>.
		/// </summary>
		/// <param name="EnumCulture">The EnumCulture.</param>
		/// <returns>The index of value if found in the list; otherwise, -1.</returns>
		public int IndexOf(EnumCulture EnumCulture)
		{
			if (EnumCulture == null)
			{
				throw new ArgumentNullException(nameof(EnumCulture));
			}

			return _list.IndexOf(EnumCulture);
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (EnumCulture)value);
		}


		/// <summary>
		/// Inserts a EnumCulture into the <see cref="EnumCultureCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index where EnumCulture should be inserted.</param>
		/// <param name="EnumCulture">The EnumCulture.</param>
		public void Insert(int index, EnumCulture EnumCulture)
		{
			if (EnumCulture == null)
			{
				throw new ArgumentNullException(nameof(EnumCulture));
			}

			_list.Insert(index, EnumCulture);
		}
		/// <summary>
		/// Reports the list's read-only flag as its fixed-size flag.
		/// </summary>
		bool IList.IsFixedSize
		{
			get
			{
				return ((IList)_list).IsReadOnly;
			}
		}

		bool IList.IsReadOnly
		{
			get
			{
				return ((IList)_list).IsReadOnly;
			}
		}

		void IList.Remove(object value)
		{
			Remove((EnumCulture)value);
		}

		/// <summary>
		/// Removes the first occurrence of a specific EnumCulture from the <see cref="EnumCultureCollection"/>.
		/// </summary>
		/// <param name="EnumCulture">The EnumCulture.</param>
		public void Remove(EnumCulture EnumCulture)
		{
			if (EnumCulture == null)
			{
				throw new ArgumentNullException(nameof(EnumCulture));
			}

			_list.Remove(EnumCulture);
		}

		/// <summary>
		/// Removes the EnumCulture at the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (EnumCulture) value;
			}
		}

		/// <summary>
		/// Gets or sets the EnumCulture at the specified index.
		/// </summary>
		/// <value></value>
		public EnumCulture this[int index]
		{
			get
			{
				return _list[index];
			}
			set
			{
				_list[index] = value;
			}
		}

		#endregion IList Members
	}

}
