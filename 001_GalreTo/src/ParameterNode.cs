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

	private QueryIdentifierExpression nameIdentifier;
	private QueryIdentifierExpression typeIdentifier;
	private bool isWildcard;
	private bool includeAllProperties;

	internal ParameterNode(StringLiteralExpression parameterType, StringLiteralExpression owner)
	{
		ParameterType = parameterType;
		Owner = owner;
	}

	/// <summary>
	/// A parameter of a query's parameter list: its name and, when given, its type.
	/// </summary>
	internal ParameterNode(QueryIdentifierExpression nameIdentifier, QueryIdentifierExpression typeIdentifier)
	{
		this.nameIdentifier = nameIdentifier;
		this.typeIdentifier = typeIdentifier;
	}

	/// <summary>
	/// The wildcard parameter list ('*': the key properties, '**': all properties).
	/// </summary>
	internal ParameterNode(bool includeAllProperties)
	{
		this.isWildcard = true;
		this.includeAllProperties = includeAllProperties;
	}

	/// <summary>
	/// Gets the parameter name.
	/// </summary>
	public QueryIdentifierExpression NameIdentifier
	{
		get
		{
			return nameIdentifier;
		}
	}

	/// <summary>
	/// Gets the parameter type, or null when the type is inferred from the property of that name.
	/// </summary>
	public QueryIdentifierExpression TypeIdentifier
	{
		get
		{
			return typeIdentifier;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the parameter list is a wildcard.
	/// </summary>
	public bool IsWildcard
	{
		get
		{
			return isWildcard;
		}
	}

	/// <summary>
	/// Gets a value indicating whether a wildcard stands for all properties rather than the keys.
	/// </summary>
	public bool IncludeAllProperties
	{
		get
		{
			return includeAllProperties;
		}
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
			if (NameIdentifier != null)
				return TypeIdentifier != null ? TypeIdentifier.DisplayName + " " + NameIdentifier.DisplayName : NameIdentifier.DisplayName;
			if (IsWildcard)
				return IncludeAllProperties ? "**" : "*";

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
