using System;
using System.ComponentModel;
using GalreTo.Model.Code;

/// <summary>
/// Represents a parameter node.
/// </summary>
internal class ParameterNode : SyntaxNode
{
	internal MethodParameter Parameter;
	private StringLiteralExpression parameterType;
	private StringLiteralExpression owner;

	internal ParameterNode(StringLiteralExpression parameterType, StringLiteralExpression owner)
	{
		ParameterType = parameterType;
		Owner = owner;
	}

	/// <summary>
	/// Gets or sets the parameter type.
	/// </summary>
	public StringLiteralExpression ParameterType
	{
		get
		{
			return parameterType;
		}
		private set
		{
			parameterType = value;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the owner designates a type.
	/// </summary>
	public bool IsStaticMember
	{
		get
		{
			// A null owner counts as non-static.
			return Owner != null && Owner.IsTypeName;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the parameter type contains the marker character.
	/// </summary>
	public bool ContainsMarkerChar
	{
		get
		{
			return ParameterType != null &&
				ParameterType.Text.IndexOf(GalreTo.Model.Properties.Resources.PreassemblyAscending[0]) >= 0;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the parameter type contains the marker text.
	/// </summary>
	public bool ContainsMarkerText
	{
		get
		{
			return ParameterType != null &&
				ParameterType.Text.IndexOf(GalreTo.Model.Properties.Resources.PreassemblyNoNull) >= 0;
		}
	}

	/// <summary>
	/// Gets or sets the owner.
	/// </summary>
	public StringLiteralExpression Owner
	{
		get
		{
			return owner;
		}
		private set
		{
			owner = value;
		}
	}

	public override string DisplayName
	{
		get
		{
			// An entity-bound parameter shows the quoted CLR type name of the entity followed by
			// the parameter type, ignoring Owner.
			if (Parameter != null && Parameter.ProjectEntity != null)
				return GalreTo.Model.Properties.Resources.PreassemblyQuote + Parameter.ProjectEntity.ClrFullTypeName +
					GalreTo.Model.Properties.Resources.PreassemblyQuote + "." + ParameterType.Text;

			if (Owner != null)
			{
				// A type-name owner is joined with the order separator; any other owner is joined
				// with a space.
				if (Owner.IsTypeName)
					return Owner.Text +
						GalreTo.Model.Properties.Resources.PreassemblyOrderSeparator +
						ParameterType.Text;

				return Owner.Text + " " + ParameterType.Text;
			}

			// This throws if ParameterType is null, even though the marker properties allow a null
			// type.
			return ParameterType.Text;
		}
	}
}
