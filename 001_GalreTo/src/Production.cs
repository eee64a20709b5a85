/*
 * Represents one grammar rule with an index, a head symbol and a body sequence. A rule counts as
 * terminal only when its body is exactly one terminal symbol. ToString gives "<head> ::= " and
 * then the body symbols, joined by a character that Handler supplies.
 */
using System;
using System.Reflection;
using System.Text;
using SytaRa.License;

internal class Production
	{
	// Members
	private int index;
	internal Symbol Head;
	internal Symbol[] Body;
	internal bool isTerminal;

	// Methods
	public Production(int index, Symbol head, Symbol[] body)
		{
		this.index = index;
		this.Head = head;
		this.Body = body;
		// A null body throws NullReferenceException; an empty body yields false.
		this.isTerminal = ((body.Length == 1) && (body[0].Kind == SymbolKind.Terminal));
		}

	// Properties
	public int Index
		{
		get { return this.index; }
		}

	public Symbol Head2
		{
		get { return this.Head; }
		}

	public string HeadText
		{
		get { return ("<" + this.Head.Name) + ">"; }
		}

	public int BodyLength
		{
		get { return this.Body.Length; }
		}
	/// <summary>
	/// Indexes Body directly, so a position outside 0..BodyLength-1 throws
	/// IndexOutOfRangeException.
	/// </summary>
	public Symbol this[int position]
		{
		get { return this.Body[position]; }
		}

	public bool IsTerminal
		{
		get { return this.isTerminal; }
		}

	public string BodyText
		{
		get
			{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < this.Body.Length; i++)
				{
				builder.Append(this.Body[i].ToString());
				// The separator goes only between symbols, so a two-symbol body gets one.
				if (i < (this.Body.Length - 1))
					{
					builder.Append((char)Handler.GetValue<int>(0x960, Assembly.GetExecutingAssembly()));
					}
				}
			return builder.ToString();
			}
		}

	// Overrides
	public override string ToString()
		{
		return ((this.HeadText + " ::= ") + this.BodyText);
		}
	}
