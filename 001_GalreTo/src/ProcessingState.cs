/// <summary>
/// Lists six processing stages, numbered zero through five in declared order.
/// </summary>
internal enum ProcessingState
{
	Initial = 0,
	Reading = 1,
	Parsing = 2,
	Resolving = 3,
	Generating = 4,
	Completed = 5,
}
