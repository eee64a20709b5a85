using System;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
/// <summary>
/// A reference to a named query parameter.
/// </summary>
internal class QueryParameterExpression : QueryExpression {
	private QuerySymbol _symbol;
	internal QueryParameterExpression(QuerySymbol symbol) : base(null, GalreTo.Model.Code.ExpressionType.ParameterReference, null) {
		Symbol = symbol;
	}
	public QuerySymbol Symbol {
		get {
			return _symbol;
		}
		private set {
			_symbol = value;
		}
	}
	public override String DisplayName {
		get {
			// Shown with an @ prefix, for example a symbol named Id displays as @Id.
			return "@" + Symbol.Name;
		}
	}
}
