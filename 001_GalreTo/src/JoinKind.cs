/// <summary>
/// Names the join variants, with Default as the zero value.
/// </summary>
internal enum JoinKind
	{
	Default = 0,
	Left = 1,
	Right = 2,
	Full = 3,
	Inner = 4,
	Cross = 5
	}
