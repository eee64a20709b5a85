/// <summary>
/// Answers whether a given name belongs to some set of names.
/// </summary>
internal interface INameSet
{
	bool Contains(string name);
}
