/*
 * Represents a tuple of query expressions that may nest other tuples, and presents them as one
 * flat list for display, so (a, (b, c), d) reads as a, b, c, d between the opening and closing
 * strings.
 */
using System;
using System.Text;
using SytaRa.License;
using GalreTo.Model.Code;
internal class SelectQueryTupleExpression : QueryExpression {
	internal QueryExpressionList Items;
	private QueryExpressionList _flattenedItems;
	internal SelectQueryTupleExpression() : base(null, ExpressionType.Tuple, null) {
		Items = new QueryExpressionList();
	}
	public QueryExpressionList FlattenedItems {
		get {
			// Flattened once and cached, so items added to Items after the first read do not
			// appear.
			if ((_flattenedItems == null)) {
				_flattenedItems = new QueryExpressionList();
				Flatten(_flattenedItems);
			}
			return _flattenedItems;
		}
	}
	/// <summary>
	/// Works depth-first: a nested tuple's items are inserted in place, keeping the overall
	/// left-to-right order.
	/// </summary>
	private void Flatten(QueryExpressionList target) {
		SelectQueryTupleExpression tuple;
		foreach (QueryNode item in Items) {
			tuple = (item as SelectQueryTupleExpression);
			if ((tuple != null)) {
				tuple.Flatten(target);
				continue;
			}
			target.AddItem(item);
		}
	}
	public override string DisplayName {
		get {
			StringBuilder builder = new StringBuilder();
			builder.Append(Handler.GetValue<string>(962, System.Reflection.Assembly.GetExecutingAssembly()));
			bool first = true;
			foreach (QueryExpression item in FlattenedItems) {
				if (!(first)) {
					builder.Append(Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
				}
				else {
					first = false;
				}
				builder.Append(item.DisplayName);
			}
			builder.Append(Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly()));
			return builder.ToString();
		}
	}
}
