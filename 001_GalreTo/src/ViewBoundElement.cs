using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using ActiproSoftware.SyntaxEditor;
using GalreTo.Model.Design;

/// <summary>
/// Represents a syntax element bound to a view, a view property or a method.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{DisplayName}")]
internal abstract class ViewBoundElement : SyntaxNode
{
	private Body body;
	private ViewProperty boundViewProperty;
	private Method targetMethod;
	private View targetView;
	private bool isBlock;
	private string blockName;
	private string displaySuffix;

	/// <summary>
	/// Creates a new <see cref="ViewBoundElement"/> object.
	/// </summary>
	protected ViewBoundElement(bool isBlock, string blockName, string displaySuffix)
	{
		IsBlock = isBlock;
		BlockName = blockName;
		DisplaySuffix = displaySuffix;
	}

	/// <summary>
	/// Gets or sets the method body.
	/// </summary>
	public Body Body
	{
		get
		{
			return body;
		}
		internal set
		{
			body = value;
		}
	}

	/// <summary>
	/// Gets the entity the element is based on.
	/// </summary>
	public Entity TargetEntity
	{
		// Resolution order is view, then view property, then method; with none of the three set,
		// this throws on the null TargetMethod.
		get
		{
			if (TargetView != null)
				return TargetView.Entity;

			if (BoundViewProperty != null)
				return BoundViewProperty.View.Entity;

			return TargetMethod.Entity;
		}
	}

	/// <summary>
	/// Gets or sets the view property.
	/// </summary>
	public ViewProperty BoundViewProperty
	{
		get
		{
			return boundViewProperty;
		}
		internal set
		{
			boundViewProperty = value;
		}
	}

	/// <summary>
	/// Gets or sets the method.
	/// </summary>
	public Method TargetMethod
	{
		get
		{
			return targetMethod;
		}
		internal set
		{
			targetMethod = value;
		}
	}

	/// <summary>
	/// Gets or sets the view.
	/// </summary>
	public View TargetView
	{
		get
		{
			return targetView;
		}
		internal set
		{
			targetView = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the element is a block.
	/// </summary>
	public bool IsBlock
	{
		get
		{
			return isBlock;
		}
		private set
		{
			isBlock = value;
		}
	}

	/// <summary>
	/// Gets the block name.
	/// </summary>
	public string BlockName
	{
		get
		{
			return blockName;
		}
		private set
		{
			blockName = value;
		}
	}

	/// <summary>
	/// Gets the display suffix.
	/// </summary>
	public string DisplaySuffix
	{
		get
		{
			return displaySuffix;
		}
		private set
		{
			displaySuffix = value;
		}
	}

	/// <summary>
	/// Appends the block name, when defined.
	/// </summary>
	protected void AppendBlockName(StringBuilder builder)
	{
		// Nothing is written for a null or empty block name, not even the prefix and suffix.
		if (!string.IsNullOrEmpty(BlockName))
		{
			builder.Append(GalreTo.Model.Properties.Resources.PreassemblyForeignKeySqlNamePrefix);
			builder.Append(BlockName);
			builder.Append(GalreTo.Model.Properties.Resources.PreassemblyForeignKeySqlNameSuffix);
		}
	}
}
