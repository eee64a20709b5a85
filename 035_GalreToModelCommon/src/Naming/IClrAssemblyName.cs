/*
 * Exposes a read-only ClrAssemblyName string for objects that carry one.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IClrAssemblyName
	{
		string ClrAssemblyName
		{
			get;
		}
	}
}
