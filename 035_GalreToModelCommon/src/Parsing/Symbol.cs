namespace GalreTo.Model.Common.Parsing
{
	/// <summary>
	/// A terminal or nonterminal symbol of a <see cref="Grammar"/>.
	/// </summary>
	internal sealed class Symbol
	{
		internal Symbol(int index, string name, SymbolType symbolType)
		{
			Index = index;
			Name = name;
			SymbolType = symbolType;
		}

		public int Index { get; private set; }

		public string Name { get; private set; }

		public SymbolType SymbolType { get; private set; }

		/// <summary>
		/// Nonterminals are shown between angle brackets, as in the grammar text.
		/// </summary>
		public override string ToString()
		{
			return SymbolType == SymbolType.NonTerminal ? "<" + Name + ">" : Name;
		}
	}

	/// <summary>
	/// A production of a <see cref="Grammar"/>: a nonterminal and the symbols it is made of.
	/// </summary>
	internal sealed class Rule
	{
		internal Rule(int index, Symbol nonTerminal, Symbol[] symbols)
		{
			Index = index;
			NonTerminal = nonTerminal;
			Symbols = symbols;
		}

		public int Index { get; private set; }

		public Symbol NonTerminal { get; private set; }

		public Symbol[] Symbols { get; private set; }

		/// <summary>
		/// The nonterminal between angle brackets, for example "&lt;andExpression&gt;".
		/// </summary>
		public string Name
		{
			get { return NonTerminal.ToString(); }
		}

		public override string ToString()
		{
			return Name + " ::= " + string.Join(" ", (object[])Symbols);
		}
	}
}
