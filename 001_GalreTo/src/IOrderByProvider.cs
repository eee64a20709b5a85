/// <summary>
/// Exposes an order-by clause for whatever type implements this interface.
/// </summary>
internal interface IOrderByProvider
{
	OrderByClause OrderByArguments { get; }
}
