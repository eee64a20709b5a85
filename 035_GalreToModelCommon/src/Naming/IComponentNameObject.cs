/*
 * Exposes a read-only ComponentName string for objects that carry one.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IComponentNameObject
	{
		string ComponentName
		{
			get;
		}
	}
}
