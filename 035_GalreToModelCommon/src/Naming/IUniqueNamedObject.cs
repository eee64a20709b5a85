/*
 * Exposes a read-only UniqueName string for objects that carry one.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IUniqueNamedObject
	{
		string UniqueName
		{
			get;
		}
	}
}
