/// <summary>
/// Classifies grammar symbols; Production uses Terminal to mark single-symbol rules.
/// </summary>
internal enum SymbolKind
	{
	Terminal = 0,
	NonTerminal = 1,
	Epsilon = 2,
	Start = 3,
	Error = 4,
	Separator = 5,
	Comment = 6,
	End = 7
	}
