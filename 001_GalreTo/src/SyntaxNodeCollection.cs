using System;
using System.Collections;
using ActiproSoftware.SyntaxEditor;
using System.ComponentModel;
using GalreTo.Runtime.Design;

/// <summary>
/// Represents a collection of <see cref="SyntaxNode"/> objects.
/// </summary>
/// <seealso cref="SyntaxNode"/>
[TypeConverter(typeof(CollectionTypeConverter))]
internal sealed class SyntaxNodeCollection : ICollection
{
	private readonly ArrayList list;

	/// <summary>
	/// Creates a new <see cref="SyntaxNodeCollection"/> object.
	/// </summary>
	internal SyntaxNodeCollection()
	{
		list = new ArrayList();
	}

	/// <summary>
	/// Sorts the list.
	/// </summary>
	public void SortDefault()
	{
		// With a null comparer, ArrayList sorts using each element's IComparable, so every node
		// must implement it or the sort throws.
		Sort(null);
	}

	/// <summary>
	/// Sorts the elements in the list.
	/// </summary>
	/// <param name="comparer">The comparer to use, or null for the default comparer.</param>
	public void Sort(System.Collections.IComparer comparer)
	{
		list.Sort(comparer);
	}

	/// <summary>
	/// Gets a node at the specified position.
	/// </summary>
	public SyntaxNode this[int index]
	{
		get
		{
			return (SyntaxNode)list[index];
		}
	}

	/// <summary>
	/// Adds a node to the list.
	/// </summary>
	/// <param name="syntaxNode">Node to add.</param>
	public void Add(SyntaxNode syntaxNode)
	{
		// Null entries are rejected so that the indexer and enumeration never return null.
		if (syntaxNode == null)
			throw new ArgumentNullException("syntaxNode");

		list.Add(syntaxNode);
	}

	/// <summary>
	/// Add a range of nodes to the list
	/// </summary>
	/// <param name="nodeCollection">The nodes to add.</param>
	internal void AddRange(SyntaxNodeCollection nodeCollection)
	{
		if (nodeCollection == null)
			throw new ArgumentNullException("nodeCollection");

		// This adds the same node objects, not copies, so one node can then belong to two
		// collections.
		foreach (SyntaxNode syntaxNode in nodeCollection)
			list.Add(syntaxNode);
	}

	/// <summary>
	/// Gets the number of elements actually contained in the list.
	/// </summary>
	public int Count
	{
		get
		{
			return list.Count;
		}
	}

	/// <summary>
	/// Returns an enumerator that can iterate through a collection.
	/// </summary>
	/// <returns>An <see cref="IEnumerator"/> for the entire list.</returns>
	public IEnumerator GetEnumerator()
	{
		return list.GetEnumerator();
	}

	/// <summary>
	/// Implemented explicitly; CopyToArray is the typed public entry point and routes through here.
	/// </summary>
	void ICollection.CopyTo(Array array, int index)
	{
		list.CopyTo(array, index);
	}

	/// <summary>
	/// Copies the entire elements to a compatible one-dimensional Array, starting at the specified index of the target array.
	/// </summary>
	/// <param name="array">The one-dimensional array that is the destination of the elements copied from this list.</param>
	/// <param name="index">The zero-based index in array at which copying begins.</param>
	public void CopyToArray(SyntaxNode[] array, int index)
	{
		((ICollection)this).CopyTo(array, index);
	}

	/// <summary>
	/// Gets a value indicating whether access to a <see cref="SyntaxNodeCollection"/> instance is synchronized (thread safe).
	/// </summary>
	/// <value>Always returns <see langword="false"/>.</value>
	/// <seealso cref="ICollection.SyncRoot"/>
	bool ICollection.IsSynchronized
	{
		get
		{
			// Always false, because the underlying ArrayList is created unsynchronized and never
			// wrapped.
			return list.IsSynchronized;
		}
	}

	/// <summary>
	/// Gets an object that can be used to synchronize access to a <see cref="SyntaxNodeCollection"/> instance.
	/// </summary>
	/// <value>The synchronization object of the underlying list.</value>
	/// <seealso cref="ICollection.IsSynchronized"/>
	object ICollection.SyncRoot
	{
		get
		{
			return list.SyncRoot;
		}
	}
}
