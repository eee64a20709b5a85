/*
 * Exposes a read-only FullName string, which INamingConvention.GetFullName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IFullNamedObject
	{
		string FullName
		{
			get;
		}
	}
}
