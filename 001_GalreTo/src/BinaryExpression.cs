/*
 * Represents a binary expression as a tree whose left and right operands are themselves
 * BinaryExpression nodes, and renders it recursively as text.
 */
using System.Reflection;
using System.Text;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

internal class BinaryExpression : SyntaxNode
	{
	// Members
	private BinaryExpression right;
	private BinaryExpression left;
	private ExpressionType operatorType;

	// Methods
	internal BinaryExpression(BinaryExpression left, ExpressionType operatorType, BinaryExpression right)
		{
		this.Operator = operatorType;
		this.Left = left;
		this.Right = right;
		}

	// Properties
	public BinaryExpression Right
		{
		get { return this.right; }
		private set { this.right = value; }
		}
	public BinaryExpression Left
		{
		get { return this.left; }
		private set { this.left = value; }
		}
	public ExpressionType Operator
		{
		get { return this.operatorType; }
		private set { this.operatorType = value; }
		}
	public override string DisplayName
		{
		get
			{
			StringBuilder builder = new StringBuilder();
			// Each level wraps its text in the same opening and closing fragments, so nested
			// operands give nested wrappers; a null operand is dropped together with its space.
			builder.Append(Handler.GetValue<string>(0x8d, Assembly.GetExecutingAssembly()));
			if (this.Left != null)
				{
				builder.Append(this.Left.DisplayName);
				builder.Append(" ");
				}
			// Append(object) writes the operator's ToString text.
			builder.Append(this.Operator);
			if (this.Right != null)
				{
				builder.Append(" ");
				builder.Append(this.Right.DisplayName);
				}
			builder.Append(Handler.GetValue<string>(0x826, Assembly.GetExecutingAssembly()));
			return builder.ToString();
			}
		}
	}
