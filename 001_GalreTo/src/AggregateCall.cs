/*
 * Models an aggregate call as a syntax node and renders it as display text. The first constructor
 * passes true and a block name to the base. The second passes false, an expression, children and
 * ORDER BY terms. DisplayName joins fragments read from Handler in a fixed order: opening text, a
 * distinct marker, arguments, children, then either the block name or the expression with sort
 * terms, and finally a wrapped suffix. SortTerm renders one ORDER BY entry and adds a direction
 * fragment.
 */
using System.Reflection;
using System.Text;
using SytaRa.License;
using GalreTo.Model.CodeEditor;

internal class AggregateCall : ExpressionNodeBase, IOrderable
	{
	// Members
	private SyntaxNodeCollection arguments;
	private SyntaxNodeCollection orderByArguments;
	private bool isDistinct;

	// Methods
	internal AggregateCall(bool distinct, SyntaxNodeCollection arguments, string blockName) : base(null, null, true, blockName, null)
		{
		// orderByArguments stays null here; OrderByArguments creates an empty collection on first
		// read, so no caller sees null.
		this.IsDistinct = distinct;
		this.arguments = arguments;
		}

	internal AggregateCall(bool distinct, SyntaxNodeCollection arguments, SyntaxNodeCollection children, BinaryExpression expression, SyntaxNodeCollection orderByArguments, string suffix) : base(expression, children, false, null, suffix)
		{
		this.IsDistinct = distinct;
		this.arguments = arguments;
		this.orderByArguments = orderByArguments;
		}

	// Properties
	public SyntaxNodeCollection OrderByArguments
		{
		get
			{
			// Lazy creation lets callers count or add terms without a null check, even when the
			// constructor received null.
			if (this.orderByArguments == null)
				{
				this.orderByArguments = new SyntaxNodeCollection();
				}
			return this.orderByArguments;
			}
		}

	public SyntaxNodeCollection Arguments
		{
		get
			{
			// DisplayName reads Count through this property, so an empty collection is allocated
			// when none was given.
			if (this.arguments == null)
				{
				this.arguments = new SyntaxNodeCollection();
				}
			return this.arguments;
			}
		}
	public bool IsDistinct
		{
		get { return this.isDistinct; }
		private set { this.isDistinct = value; }
		}

	public override string DisplayName
		{
		get
			{
			StringBuilder builder = new StringBuilder();
			builder.Append(Handler.GetValue<string>(0x290, Assembly.GetExecutingAssembly()));
			if (this.IsDistinct)
				{
				builder.Append(Handler.GetValue<string>(0x135, Assembly.GetExecutingAssembly()));
				}
			// flag marks the first item so a separator goes only between items: three arguments
			// get two separators.
			bool flag = true;
			if (this.Arguments.Count > 0)
				{
				builder.Append(Handler.GetValue<string>(0x8d, Assembly.GetExecutingAssembly()));
				// The foreach casts each element to ParameterNode, and an element of another type
				// throws InvalidCastException.
				foreach (ParameterNode parameter in this.Arguments)
					{
					if (!flag)
						{
						builder.Append(Handler.GetValue<string>(0xa04, Assembly.GetExecutingAssembly()));
						}
					else
						{
						flag = false;
						}
					builder.Append(parameter.DisplayName);
					}
				builder.Append(Handler.GetValue<string>(0x826, Assembly.GetExecutingAssembly()));
				}
			// A null or empty Children adds nothing; num plays the role flag plays above.
			if ((this.Children != null) && (this.Children.Count > 0))
				{
				int num = 0;
				builder.Append(Handler.GetValue<string>(0xb22, Assembly.GetExecutingAssembly()));
				foreach (SyntaxNode child in this.Children)
					{
					if (num > 0)
						{
						builder.Append(Handler.GetValue<string>(0xa04, Assembly.GetExecutingAssembly()));
						}
					builder.Append(child.DisplayName);
					num++;
					}
				}
			// Only one of the block name or the expression with sort terms is written, never both.
			if (this.IsBlock)
				{
				builder.Append(Handler.GetValue<string>(0xd21, Assembly.GetExecutingAssembly()));
				this.AppendBlockName(builder);
				}
			else
				{
				if (this.Expression != null)
					{
					builder.Append(Handler.GetValue<string>(0x368, Assembly.GetExecutingAssembly()));
					builder.Append(this.Expression.DisplayName);
					}
				// flag is reset because the argument loop may have cleared it.
				flag = true;
				if (this.OrderByArguments.Count > 0)
					{
					builder.Append(Handler.GetValue<string>(0xe1, Assembly.GetExecutingAssembly()));
					foreach (SortTerm term in this.OrderByArguments)
						{
						if (!flag)
							{
							builder.Append(Handler.GetValue<string>(0xa04, Assembly.GetExecutingAssembly()));
							}
						else
							{
							flag = false;
							}
						builder.Append(term.DisplayName);
						}
					}
				}
			// The suffix goes between two characters that Handler returns as ints and that are
			// cast to char; a null or empty suffix adds neither character.
			if (!string.IsNullOrEmpty(this.DisplaySuffix))
				{
				builder.Append((char)Handler.GetValue<int>(0x7a9, Assembly.GetExecutingAssembly()));
				builder.Append(this.DisplaySuffix);
				builder.Append((char)Handler.GetValue<int>(0x619, Assembly.GetExecutingAssembly()));
				}
			return builder.ToString();
			}
		}
	}
/// <summary>
/// One ORDER BY entry, built on a string-literal expression and carrying a sort direction.
/// </summary>
internal class SortTerm : ParameterNode
	{
	// Members
	private bool isDescending;

	// Methods
	internal SortTerm(StringLiteralExpression expression, bool descending) : base(expression, null)
		{
		this.IsDescending = descending;
		}

	// Properties
	public bool IsDescending
		{
		get { return this.isDescending; }
		private set { this.isDescending = value; }
		}
	public override string DisplayName
		{
		get
			{
			// The base text gets one of two fragments, and only IsDescending decides which.
			if (this.IsDescending)
				{
				return (base.DisplayName + Handler.GetValue<string>(0x7ea, Assembly.GetExecutingAssembly()));
				}
			return (base.DisplayName + Handler.GetValue<string>(0xcfc, Assembly.GetExecutingAssembly()));
			}
		}
	}
