/*
 * Type name editor that opens its control in namespaces-only mode. It passes the context's
 * instance to the control, or null when there is no context.
 */
using System.ComponentModel;

namespace GalreTo.Model.Design
{

	public class NamespaceEditor : TypeNameEditor
	{
		public NamespaceEditor()
		{
		}

		protected override TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			return new TypeNameControl(project, context != null ? context.Instance : null, TypeNameControlOptions.NamespacesOnly);
		}

	}

}
