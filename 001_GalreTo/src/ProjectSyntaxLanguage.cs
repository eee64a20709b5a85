using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System.Reflection;

/// <summary>
/// Represents a CodeFluent Genesis language.
/// </summary>
internal class ProjectSyntaxLanguage : DynamicSyntaxLanguage
{
	/// <summary>
	/// Creates a new <see cref="ProjectSyntaxLanguage"/> object.
	/// </summary>
	public ProjectSyntaxLanguage()
		: base(
		Assembly.GetExecutingAssembly(),
		Assembly.GetExecutingAssembly().GetName().Name + ".CodeFluent.Language.lng", 0)
	{

	}
}
