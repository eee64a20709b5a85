using System;
using System.Collections.Generic;

namespace GalreTo.Runtime.Utilities
{
	/// <summary>
	/// Service for enumerator convertion.
	/// </summary>
	public class EnumeratorConverter<T1, T2> where T1 : T2
	{
		/// <summary>
		/// Convert an enumerable collection to an enumerator.
		/// </summary>
		/// <param name="e">The enumerable.</param>
		/// <returns>An enumerator on T1.</returns>
		public static IEnumerator<T1> GetEnumerator(IEnumerable<T2> e)
		{
			// A null source gives an empty sequence instead of throwing, in every overload.
			if (e != null)
			{
				foreach (T2 item in e)
				{
					// Boxing first lets the generic cast compile; it fails with
					// InvalidCastException when an item is not a T1.
					yield return (T1)(object)item;
				}
			}
		}

		/// <summary>
		/// Convert an enumerable collection to an enumerable collection.
		/// </summary>
		/// <param name="e">The enumerable.</param>
		/// <returns>An enumerable on T1.</returns>
		public static IEnumerable<T1> GetEnumerable(IEnumerable<T2> e)
		{
			if (e != null)
			{
				foreach (T2 item in e)
				{
					yield return (T1)(object)item;
				}
			}
		}

		/// <summary>
		/// Convert an enumerator to an enumerable collection.
		/// </summary>
		/// <param name="e">The enumerator.</param>
		/// <returns>An enumerable on T1.</returns>
		public static IEnumerable<T1> GetEnumerable(IEnumerator<T2> e)
		{
			if (e != null)
			{
				// Consumes the given enumerator from its current position and neither resets nor
				// disposes it.
				while (e.MoveNext())
				{
					yield return (T1)(object)e.Current;
				}
			}
		}

		/// <summary>
		/// Convert an enumerator to an enumerator.
		/// </summary>
		/// <param name="e">The enumerator.</param>
		/// <returns>An enumerator on T1.</returns>
		public static IEnumerator<T1> GetEnumerator(IEnumerator<T2> e)
		{
			if (e != null)
			{
				while (e.MoveNext())
				{
					yield return (T1)(object)e.Current;
				}
			}
		}

		/// <summary>
		/// Convert an enumerable collection to an enumerator.
		/// </summary>
		/// <param name="e">The enumerable.</param>
		/// <returns>An enumerator on T2.</returns>
		public static IEnumerator<T2> GetEnumerator(IEnumerable<T1> e)
		{
			if (e != null)
			{
				foreach (T1 item in e)
				{
					// Every T1 is a T2, so this direction's cast never fails for non-null items.
					yield return (T2)(object)item;
				}
			}
		}

		/// <summary>
		/// Convert an enumerable collection to an enumerable collection.
		/// </summary>
		/// <param name="e">The enumerable.</param>
		/// <returns>An enumerable on T2.</returns>
		public static IEnumerable<T2> GetEnumerable(IEnumerable<T1> e)
		{
			if (e != null)
			{
				foreach (T1 item in e)
				{
					yield return (T2)(object)item;
				}
			}
		}

		/// <summary>
		/// Convert an enumerator to an enumerable collection.
		/// </summary>
		/// <param name="e">The enumerator.</param>
		/// <returns>An enumerable on T2.</returns>
		public static IEnumerable<T2> GetEnumerable(IEnumerator<T1> e)
		{
			if (e != null)
			{
				while (e.MoveNext())
				{
					yield return (T2)(object)e.Current;
				}
			}
		}

		/// <summary>
		/// Convert an enumerator to an enumerator.
		/// </summary>
		/// <param name="e">The enumerator.</param>
		/// <returns>An enumerator on T2.</returns>
		public static IEnumerator<T2> GetEnumerator(IEnumerator<T1> e)
		{
			if (e != null)
			{
				while (e.MoveNext())
				{
					yield return (T2)(object)e.Current;
				}
			}
		}
	}
}
