/*
 * Exposes a read-only ShortName string, which INamingConvention.GetShortName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IShortNamedObject
	{
		string ShortName
		{
			get;
		}
	}
}
