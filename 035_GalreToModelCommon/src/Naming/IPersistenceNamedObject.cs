/*
 * Exposes a read-only Name, which INamingConvention.GetPersistenceName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IPersistenceNamedObject
	{
		string Name
		{
			get;
		}
	}
}
