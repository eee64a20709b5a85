/// <summary>
/// Lets a type compare itself with a model node, returning an integer.
/// </summary>
internal interface IModelNodeComparable
{
	int CompareTo(GalreTo.Model.Node other);
}
