/*
 * Describes a select expression either as raw text or as columns drawn from a source, with items
 * and an optional alias; DisplayName renders a readable summary from whichever form was built. The
 * first constructor passes the text and true to the base, and the second passes the source, items,
 * false and the alias.
 */
using System;
using System.Data;
using System.Text;
using GalreTo.Model.Code;
using SytaRa.License;
internal class SelectQueryExpression : SelectExpressionBase {
	private QueryExpressionList _columns;
	internal SelectQueryExpression(QueryExpressionList columns, string text) : base(null, null, true, text, null) {
		_columns = columns;
	}
	internal SelectQueryExpression(QueryExpressionList columns, QueryExpressionList items, QueryExpression source, string alias) : base(source, items, false, null, alias) {
		_columns = columns;
	}
	public QueryExpressionList Columns {
		get {
			// Created on first read, so a null list from either constructor shows as empty instead
			// of failing.
			if (_columns == null) {
				_columns = new QueryExpressionList();
			}
			return _columns;
		}
	}
	public override string DisplayName {
		get {
			StringBuilder builder = new StringBuilder();
			builder.Append(Handler.GetValue<string>(2100, System.Reflection.Assembly.GetExecutingAssembly()));
			bool first = true;
			if ((Columns.Count > 0)) {
				builder.Append(Handler.GetValue<string>(962, System.Reflection.Assembly.GetExecutingAssembly()));
				// The foreach casts each column to QueryColumnExpression, so any other item type
				// in Columns throws InvalidCastException here.
				foreach (QueryColumnExpression column in Columns) {
					if (!(first)) {
						builder.Append(Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
					}
					else {
						first = false;
					}
					builder.Append(column.DisplayName);
				}
				builder.Append(Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly()));
			}
			// Raw text and Source exclude each other in the output: a raw-text select never shows
			// its source.
			if (IsRawText) {
				builder.Append(Handler.GetValue<string>(2377, System.Reflection.Assembly.GetExecutingAssembly()));
				AppendRawText(builder);
			}
			else {
				if ((Source != null)) {
					builder.Append(Handler.GetValue<string>(132, System.Reflection.Assembly.GetExecutingAssembly()));
					builder.Append(Source.DisplayName);
				}
			}
			if (!(string.IsNullOrEmpty(Alias))) {
				builder.Append((char)Handler.GetValue<System.Int32>(83, System.Reflection.Assembly.GetExecutingAssembly()));
				builder.Append(Alias);
				builder.Append((char)Handler.GetValue<System.Int32>(23, System.Reflection.Assembly.GetExecutingAssembly()));
			}
			return builder.ToString();
		}
	}
}
