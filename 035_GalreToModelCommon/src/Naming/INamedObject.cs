/*
 * Exposes a read-only Name string, which INamingConvention.GetName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface INamedObject
	{
		string Name
		{
			get;
		}
	}
}
