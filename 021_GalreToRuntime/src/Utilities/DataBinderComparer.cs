using System;
using System.Collections.Generic;
using System.Collections;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Utilities
{
	/// <summary>
	/// Provides comparers using a data binding expression, with an optional string fallback comparison.
	/// </summary>
	public class DataBinderComparer : IComparer
	{
		// fields
		private string _expression;

		// constructors
		public DataBinderComparer(string expression) : this(expression, ListSortDirection.Ascending)
		{
		}

		public DataBinderComparer(string expression, ListSortDirection direction)
		{
			_expression = expression;
			Direction = direction;
		}

		// properties

		public virtual string Expression
		{
			get
			{
				return _expression;
			}
			set
			{
				_expression = ConvertUtilities.Nullify(value, true);
			}
		}

		public virtual StringComparison? FallbackComparison
		{
			get;
			set;
		}

		public virtual ListSortDirection Direction
		{
			get;
			set;
		}

		// static methods

		public static int Compare(object x, object y, string expression, ListSortDirection direction)
		{
			return Compare(x, y, expression, direction, null);
		}

		/// <summary>
		/// Compares two items, optionally through a data binding expression evaluated on each, and
		/// negates the result for descending order. Example: in descending order, if 3.CompareTo(5)
		/// gives a negative value, the method returns a positive one, so 5 sorts before 3.
		/// </summary>
		public static int Compare(object x, object y, string expression, ListSortDirection direction, StringComparison? fallbackComparison)
		{
			if (ReferenceEquals(x, y))
			{
				return 0;
			}

			// With a fallback comparison set, null items become empty strings, so the null
			// ordering just below never applies to the items themselves.
			if (fallbackComparison.HasValue)
			{
				if (x == null)
				{
					x = string.Empty;
				}

				if (y == null)
				{
					y = string.Empty;
				}
			}

			// These checks return before the direction flip, so a null item sorts first even in
			// descending order.
			if (x == null)
			{
				if (y == null)
				{
					return 0;
				}

				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			object xv;
			object yv;

			// A null expression compares the items themselves.
			if (expression != null)
			{
				xv = DataBindingEvaluator.Eval(x, expression);
				yv = DataBindingEvaluator.Eval(y, expression);
			}
			else
			{
				xv = x;
				yv = y;
			}

			// Null evaluated values get the same ordering as null items, again ignoring direction.
			if (xv == null)
			{
				if (yv == null)
				{
					return 0;
				}

				return -1;
			}

			if (yv == null)
			{
				return 1;
			}

			IComparable xc = xv as IComparable;
			IComparable yc = yv as IComparable;
			int result;

			// Both values must implement IComparable; otherwise, without a fallback, an exception
			// is thrown naming both values and both item types.
			if (xc == null || yc == null)
			{
				if (!fallbackComparison.HasValue)
				{
					throw new GalreToRuntimeException(SR.GetString("notComparable", xv.ToString(), yv.ToString(), x.GetType().FullName, y.GetType().FullName));
				}

				// The fallback formats both values as text and compares them with the chosen
				// StringComparison. For example, 10 and 9 become "10" and "9", and an ordinal
				// comparison puts "10" first.
				string xs = string.Format("{0}", xv);
				result = string.Compare(xs, string.Format("{0}", yv), fallbackComparison.Value);
			}
			else
			{
				result = xc.CompareTo(yc);
			}

			if (direction == ListSortDirection.Descending)
			{
				return -result;
			}

			return result;
		}

		// methods

		public virtual int Compare(object x, object y)
		{
			// Reads the current property values on each call, so changing them changes later
			// comparisons.
			return Compare(x, y, Expression, Direction, FallbackComparison);
		}
	}

	/// <summary>
	/// Provides typed comparers using a data binding expression, with an optional string fallback comparison.
	/// </summary>
	public class DataBinderComparer<T> : DataBinderComparer, IComparer<T>
	{
		// constructors
		public DataBinderComparer(string expression) : this(expression, ListSortDirection.Ascending)
		{
		}

		public DataBinderComparer(string expression, ListSortDirection direction) : base(expression, direction)
		{
		}

		// static methods

		public static int Compare(T x, T y, string expression, ListSortDirection direction)
		{
			return Compare(x, y, expression, direction, null);
		}

		public static int Compare(T x, T y, string expression, ListSortDirection direction, StringComparison? fallbackComparison)
		{
			// The casts send the call to the object overload in the base class; with T arguments,
			// overload resolution would pick this method again.
			return Compare((object)x, (object)y, expression, direction, fallbackComparison);
		}

		// methods

		public virtual int Compare(T x, T y)
		{
			// Implements IComparer<T> through the typed static overload, which forwards to the
			// object version.
			return Compare(x, y, Expression, Direction, FallbackComparison);
		}
	}
}
