using System.Diagnostics;
using GalreTo.Model.Code;
#region ActiproSoftware
using ActiproSoftware.SyntaxEditor;
#endregion ActiproSoftware
using GalreTo.Model.Common.Naming;

/// <summary>
/// Represents a <see cref="SyntaxNode"/>.
/// </summary>
[DebuggerDisplay("{DisplayName}")]
internal abstract class SyntaxNode : GalreTo.Model.Common.Naming.IDisplayNamedObject
{
	/// <summary>
	/// Creates a new <see cref="SyntaxNode"/> object.
	/// </summary>
	protected SyntaxNode()
	{

	}

	/// <summary>
	/// Gets the display name for the current object.
	/// </summary>
	public virtual string DisplayName
	{
		get
		{
			// The base class has no name; derived nodes override this, and a null here is what the
			// debugger display shows for nodes that don't.
			return null;
		}
	}
}
