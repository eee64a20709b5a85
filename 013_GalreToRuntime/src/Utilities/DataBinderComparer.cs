/*
 * Sorts objects by comparing the values that an expression, evaluated through
 * DataBindingEvaluator, yields for each, or the objects themselves when there is no expression.
 * Nulls sort first and are returned before the direction is applied, so they stay first in
 * descending order too. Values that do not implement IComparable are compared as formatted strings
 * when a fallback comparison is set, and otherwise raise a GalreToRuntimeException. The generic
 * subclass adds a typed IComparer<T> and can take the expression from a PropertyDescriptor's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Utilities
{
	public class DataBinderComparer : IComparer
	{
		private string _expression;

		public DataBinderComparer(string expression)
			: this(expression, ListSortDirection.Ascending)
		{
		}

		public DataBinderComparer(string expression, ListSortDirection direction)
		{
			// Assigns the field directly, so the constructor skips the Nullify call in the
			// Expression setter.
			_expression = expression;
			this.Direction = direction;
		}

		public virtual string Expression
		{
			get { return _expression; }
			set { _expression = ConvertUtilities.Nullify(value, true); }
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

		public static int Compare(object x, object y, string expression, ListSortDirection direction)
		{
			return Compare(x, y, expression, direction, null);
		}

		public static int Compare(object x, object y, string expression, ListSortDirection direction, StringComparison? fallbackComparison)
		{
			if (object.ReferenceEquals(x, y))
				return 0;

			// With a fallback set, null objects are treated as empty strings, so they compare as
			// "" instead of sorting first.
			if (fallbackComparison != null)
			{
				if (x == null)
					x = string.Empty;
				if (y == null)
					y = string.Empty;
			}

			// Example: x=null and y="a" with no fallback gives -1 even for Descending, because
			// these returns come before the sign flip.
			if (x == null)
			{
				if (y == null)
					return 0;
				else
					return -1;
			}
			if (y == null)
			{
				return 1;
			}

			// values to be compared
			object av, bv;

			// if no expression, objects are already values
			if (expression != null)
			{
				av = DataBindingEvaluator.Eval(x, expression);
				bv = DataBindingEvaluator.Eval(y, expression);
			}
			else
			{
				av = x;
				bv = y;
			}

			// (null, null) = 0

			if (av == null)
			{
				if (bv == null)
					return 0;
				else
					return -1;
			}
			if (bv == null)
			{
				return 1;
			}

			var ix = (av as IComparable);
			var iy = (bv as IComparable);
			int result;
			if (ix == null || iy == null)
			{
				if (fallbackComparison == null)
					throw new GalreToRuntimeException(SR.GetString("notComparable", av.ToString(), bv.ToString(), x.GetType().FullName, y.GetType().FullName));
				// Example: 10 and "9" compare as "10" against "9", so string order puts 10 first.
				result = string.Compare(string.Format("{0}", av), string.Format("{0}", bv), fallbackComparison.Value);
			}
			else
			{
				result = ix.CompareTo(iy);
			}

			// Only non-null results are negated; equal values give 0 in both directions.
			if (direction == ListSortDirection.Descending)
				return -result;
			return result;
		}

		public virtual int Compare(object x, object y)
		{
			return Compare(x, y, Expression, Direction, FallbackComparison);
		}
	}

	public class DataBinderComparer<T> : DataBinderComparer, IComparer<T>
	{
		public DataBinderComparer(string expression)
			: this(expression, ListSortDirection.Ascending)
		{
		}

		public DataBinderComparer(string expression, ListSortDirection direction)
			: base(expression, direction)
		{
		}

		public DataBinderComparer(PropertyDescriptor property, ListSortDirection direction)
			: this(GetExpression(property), direction)
		{
		}

		private static string GetExpression(PropertyDescriptor property)
		{
			if (property == null)
				throw new ArgumentNullException("property");

			// The property name becomes the expression that each item is evaluated with.
			return property.Name;
		}

		public static int Compare(T x, T y, string expression, ListSortDirection direction)
		{
			return Compare(x, y, expression, direction, null);
		}

		public static int Compare(T x, T y, string expression, ListSortDirection direction, StringComparison? fallbackComparison)
		{
			return DataBinderComparer.Compare(x, y, expression, direction, fallbackComparison);
		}

		public virtual int Compare(T x, T y)
		{
			return Compare(x, y, Expression, Direction, FallbackComparison);
		}
	}
}
