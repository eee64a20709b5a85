/*
 * Exposes a read-only ClassName string for objects that carry one.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IClassNameObject
	{
		string ClassName
		{
			get;
		}
	}
}
