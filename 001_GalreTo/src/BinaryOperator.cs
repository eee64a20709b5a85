/// <summary>
/// Lists arithmetic, comparison and pattern operators; None is zero.
/// </summary>
internal enum BinaryOperator
	{
	None = 0,
	Plus = 1,
	Minus = 2,
	Multiply = 3,
	Divide = 4,
	Modulo = 5,
	Equal = 6,
	NotEqual = 7,
	LessThan = 8,
	GreaterThan = 9,
	Like = 10
	}
