/// <summary>
/// Eight sort levels, from Default at zero up to Seventh at seven.
/// </summary>
internal enum SortLevel
{
	Default = 0,
	First = 1,
	Second = 2,
	Third = 3,
	Fourth = 4,
	Fifth = 5,
	Sixth = 6,
	Seventh = 7,
}
