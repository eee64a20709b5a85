/*
 * Exposes a read-only ClrFullTypeName string, which INamingConvention.GetClrFullTypeName accepts.
 */
namespace GalreTo.Model.Common.Naming
{
	public interface IClrFullTypeNamedObject
	{
		string ClrFullTypeName
		{
			get;
		}
	}
}
