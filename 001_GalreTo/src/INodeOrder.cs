/// <summary>
/// Declares an ordering comparison against another GalreTo.Model.Node instance.
/// </summary>
internal interface INodeOrder
	{
	// Methods
	int CompareTo(GalreTo.Model.Node other);
	}
