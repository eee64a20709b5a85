/*
 * Exposes a read-only DisplayName string, which INamingConvention.GetDisplayName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IDisplayNamedObject
	{
		string DisplayName
		{
			get;
		}
	}
}
