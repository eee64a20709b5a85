/*
 * Declares a membership test for whether a name is in the set.
 */
using GalreTo.Runtime.Utilities;

internal interface INameSet
	{
	// Methods
	bool Contains(string name);
	}
