namespace GalreTo.Model.Design
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using GalreTo.Runtime.Design;

	/// <summary>
	/// TypeName editor.
	/// </summary>
	public class SimpleKeyTypeNameEditor : TypeNameEditor
	{
	    /// <summary>
	    /// Gets the <see cref="TypeNameControl"/>.
	    /// </summary>
	    /// <param name="project">Project to use.</param>
	    /// <param name="obj">Object which is the source of this type name.</param>
	    /// <param name="context">Context to use.</param>
	    /// <param name="provider">Provider to use.</param>
	    /// <param name="value">Value to associate with TypeName editor.</param>
	    /// <returns>A new <see cref="TypeNameControl"/>.</returns>
        protected override TypeNameControl CreateControl(Project project, IPartTypedObject obj, ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Only simple key types are offered. Favorite, CLR, external and other type groups are
            // removed, and the project types group is dropped when it is empty.
            return new TypeNameControl(project, context != null ? context.Instance : null, TypeNameControlOptions.SimpleKeyTypesOnly | TypeNameControlOptions.RemoveProjectTypesIfNone | TypeNameControlOptions.RemoveFavoriteTypes | TypeNameControlOptions.RemoveClrTypes | TypeNameControlOptions.RemoveOtherTypes | TypeNameControlOptions.RemoveExternalTypes);
        }
	}
}
