/*
 * Declares a naming strategy that computes each kind of name for an object: plain, short, full,
 * display, CLR type, persistence and persistence short. Every method takes an IDictionary context
 * along with the object.
 */
using System.Collections;

namespace GalreTo.Model.Common.Naming
{
	public interface INamingConvention
	{
		string GetName(INamedObject obj, IDictionary context);

		string GetShortName(IShortNamedObject obj, IDictionary context);

		string GetFullName(IFullNamedObject obj, IDictionary context);

		string GetDisplayName(IDisplayNamedObject obj, IDictionary context);

		string GetClrFullTypeName(IClrFullTypeNamedObject obj, IDictionary context);

		string GetPersistenceName(IPersistenceNamedObject obj, IDictionary context);

		string GetPersistenceShortName(IPersistenceShortNamedObject obj, IDictionary context);
	}
}
