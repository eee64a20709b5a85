/*
 * Exposes a read-only Name, which INamingConvention.GetPersistenceShortName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IPersistenceShortNamedObject
	{
		string Name
		{
			get;
		}
	}
}
