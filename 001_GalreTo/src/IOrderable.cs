/// <summary>
/// Exposes ORDER BY terms; AggregateCall implements this through a lazily created collection.
/// </summary>
internal interface IOrderable
	{
	// Properties
	SyntaxNodeCollection OrderByArguments { get; }
	}
