/*
 * Exposes a Name string that callers can both read and set.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IEditableNamedObject
	{
		string Name
		{
			get;
			set;
		}
	}
}
