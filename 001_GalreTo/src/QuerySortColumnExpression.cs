/*
 * Represents a column in a sort list together with its direction; its display name is the base
 * column's display name followed by one of two suffix strings from Handler, chosen by IsAscending.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SytaRa.License;
internal class QuerySortColumnExpression : QueryColumnExpression {
	private Boolean _isAscending;
	internal QuerySortColumnExpression(QuerySymbol symbol, Boolean isAscending) : base(symbol, null) {
		IsAscending = isAscending;
	}
	public Boolean IsAscending {
		get {
			return _isAscending;
		}
		private set {
			_isAscending = value;
		}
	}
	public override string DisplayName {
        get { return base.DisplayName + ((IsAscending) ? Handler.GetValue<string>(1043, System.Reflection.Assembly.GetExecutingAssembly()) : (Handler.GetValue<string>(2946, System.Reflection.Assembly.GetExecutingAssembly()))); }
	}
}
