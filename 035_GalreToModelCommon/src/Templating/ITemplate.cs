/*
 * Lets a template object initialize itself with a writer, a context dictionary and a Template.
 */
using System.Collections;
using System.IO;

namespace GalreTo.Model.Common.Templating
{
	public interface ITemplate
	{
		void Initialize(TextWriter writer, IDictionary context, Template template);
	}
}
