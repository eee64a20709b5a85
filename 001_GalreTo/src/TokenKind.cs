/// <summary>
/// Eleven token categories, from Unknown at zero to EndOfFile at ten.
/// </summary>
internal enum TokenKind
{
	Unknown = 0,
	Identifier = 1,
	Number = 2,
	String = 3,
	Operator = 4,
	Keyword = 5,
	Comment = 6,
	Whitespace = 7,
	Newline = 8,
	Punctuation = 9,
	EndOfFile = 10,
}
