/*
 * Builds the text shown for a method node from a fixed prefix, an optional parenthesized parameter
 * list, then either a block name or the bound expression's display name, and finally an optional
 * braced suffix. The first constructor makes a block node with no expression or arguments; the
 * second binds an expression and arguments instead.
 */
using System.Text;
using System.ComponentModel;
using GalreTo.Model.Code;
using ActiproSoftware.SyntaxEditor;

/// <summary>
/// Represents a method display node.
/// </summary>
internal class MethodDisplayNode : ExpressionNodeBase
{
	/// <summary>
	/// May be null from either constructor; the Parameters getter replaces null with an empty
	/// collection.
	/// </summary>
	private SyntaxNodeCollection parameters;

	/// <summary>
	/// Creates a new <see cref="MethodDisplayNode"/> object.
	/// </summary>
	internal MethodDisplayNode(SyntaxNodeCollection parameters, string blockName)
		: base(null, null, true, blockName, null)
	{
		this.parameters = parameters;
	}

	/// <summary>
	/// Creates a new <see cref="MethodDisplayNode"/> object.
	/// </summary>
	internal MethodDisplayNode(SyntaxNodeCollection parameters, SyntaxNodeCollection arguments, BinaryExpression expression, string displaySuffix)
		: base(expression, arguments, false, null, displaySuffix)
	{
		this.parameters = parameters;
	}

	/// <summary>
	/// Gets the parameters associated with the current object.
	/// </summary>
	public SyntaxNodeCollection Parameters
	{
		get
		{
			if (parameters == null)
				parameters = new SyntaxNodeCollection();

			return parameters;
		}
	}

	/// <summary>
	/// Gets the display name.
	/// </summary>
	public override string DisplayName
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(GalreTo.Model.Properties.Resources.PreassemblyPrefix);

			bool first = true;
			if (Parameters.Count > 0)
			{
				sb.Append(GalreTo.Model.Properties.Resources.PreassemblyOpenParenthesis);
				// Each element must be a ParameterNode, or the cast in this loop throws.
				foreach (ParameterNode columnPreassembly in Parameters)
				{
					// The separator goes before every parameter except the first, so three
					// parameters a, b, c give a, separator, b, separator, c.
					if (first == false)
						sb.Append(GalreTo.Model.Properties.Resources.PreassemblySeparator);
					else
						first = false;

					sb.Append(columnPreassembly.DisplayName);
				}
				sb.Append(GalreTo.Model.Properties.Resources.PreassemblyCloseParenthesis);
			}

			// Block nodes show the block name; otherwise the expression is shown when set, and
			// neither is appended when both are absent.
			if (IsBlock)
			{
				sb.Append(GalreTo.Model.Properties.Resources.PreassemblyForeignKeyPrefix);
				AppendBlockName(sb);
			}
			else if (Expression != null)
			{
				sb.Append(GalreTo.Model.Properties.Resources.PreassemblyObjecPrefix);
				sb.Append(Expression.DisplayName);
			}

			// Null and empty suffixes are both skipped, so braces appear only around real text.
			if (!string.IsNullOrEmpty(DisplaySuffix))
			{
				sb.Append('{');
				sb.Append(DisplaySuffix);
				sb.Append('}');
			}

			return sb.ToString();
		}
	}
}
