using System;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
/// <summary>
/// A reference to a named query parameter.
/// </summary>
internal class QueryParameterExpression : QueryExpression {
	private QueryIdentifierExpression _identifier;
	internal QueryParameterExpression(QueryIdentifierExpression identifier) : base(null, GalreTo.Model.Code.ExpressionType.ParameterReference, null) {
		Identifier = identifier;
	}
	public QueryIdentifierExpression Identifier {
		get {
			return _identifier;
		}
		private set {
			_identifier = value;
		}
	}
	public override String DisplayName {
		get {
			// Shown with an @ prefix, for example a parameter named Id displays as @Id.
			return "@" + Identifier.Name;
		}
	}
}
