/*
 * Models grammar rules for display and inspection: a GrammarProduction pairs a head symbol with an
 * ordered body of GrammarSymbols, and each symbol renders itself according to its kind. A
 * production's text is <Head> ::= followed by the body symbols' text joined by a separator
 * character, and terminal names are escaped so that grammar metacharacters read as literals.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using SytaRa.License;
internal class GrammarProduction {
	private int _index;
	internal GrammarSymbol HeadSymbol;
	internal GrammarSymbol[] BodySymbols;
	internal Boolean IsSingleNonTerminalValue;
	public GrammarProduction(int index, GrammarSymbol head, GrammarSymbol[] body) {
		_index = index;
		HeadSymbol = head;
		BodySymbols = body;
		// Computed once here, and true only for a body of exactly one non-terminal; BodySymbols is
		// an internal field, so reassigning it later does not update this flag.
		IsSingleNonTerminalValue = ((body.Length == 1) && (body[0].Kind == SymbolKind.NonTerminal));
	}
	public Int32 Index {
		get {
			return _index;
		}
	}
	public GrammarSymbol Head {
		get {
			return HeadSymbol;
		}
	}
	public String HeadText {
		get {
			return ('<' + HeadSymbol.Name + '>');
		}
	}
	public Int32 Count {
		get {
			return BodySymbols.Length;
		}
	}
	[IndexerName("Symbol")]
	public GrammarSymbol this[int index] {
		get {
			return BodySymbols[index];
		}
	}
	public Boolean IsSingleNonTerminal {
		get {
			return IsSingleNonTerminalValue;
		}
	}
	public String BodyText {
		get {
			StringBuilder builder = new StringBuilder();
			// The separator goes only between symbols, so a body of three symbols gets two
			// separators and an empty body yields an empty string.
			for (int i = 0; (i < BodySymbols.Length); i++) {
				builder.Append(BodySymbols[i].ToString());
				if ((i < (BodySymbols.Length - 1))) {
					builder.Append((char)Handler.GetValue<System.Int32>(775, System.Reflection.Assembly.GetExecutingAssembly()));
				}
			}
			return builder.ToString();
		}
	}
	public override String ToString() {
		return ((HeadText + " ::= ") + BodyText);
	}
}
internal class GrammarSymbol {
	private const String SpecialCharacters = "|-+*?()[]{}<>!";
	internal Int32 SymbolIndex;
	private String _name;
	internal SymbolKind KindValue;
	private String _text;
	public GrammarSymbol(int index, String name, SymbolKind kind) {
		SymbolIndex = index;
		_name = name;
		KindValue = kind;
	}
	public Int32 Index {
		get {
			return SymbolIndex;
		}
	}
	public String Name {
		get {
			return _name;
		}
	}
	public SymbolKind Kind {
		get {
			return KindValue;
		}
	}
	public override String ToString() {
		// Text is built on the first call and cached in _text; later writes to the internal
		// KindValue field do not change text already produced.
		if ((_text == null)) {
			switch (Kind) {
                case SymbolKind.NonTerminal: {
                    _text = (((char)Handler.GetValue<System.Int32>(3330, System.Reflection.Assembly.GetExecutingAssembly())) + (Name + ((char)Handler.GetValue<System.Int32>(242, System.Reflection.Assembly.GetExecutingAssembly()))));
                    break;
                }
                case SymbolKind.Terminal: {
                    _text = Escape(Name);
                    break;
                }
                default: {
                    _text = (((char)Handler.GetValue<System.Int32>(2565, System.Reflection.Assembly.GetExecutingAssembly())) + (Name + ((char)Handler.GetValue<System.Int32>(1336, System.Reflection.Assembly.GetExecutingAssembly()))));
                    break;
                }
            }
		}
		return _text;
	}
	/// <summary>
	/// Escapes a terminal name one character at a time. The wrapping character itself is replaced
	/// by a string from Handler. Any character in SpecialCharacters, or the one extra Handler
	/// character, is enclosed between two wrapping characters. For example, a+b becomes a, then +
	/// enclosed in wrapping characters, then b.
	/// </summary>
	private static String Escape(String text) {
		StringBuilder builder = new StringBuilder();
		for (int i = 0; (i < text.Length); i++) {
			Char c = text[i];
			if ((c == ((char)Handler.GetValue<System.Int32>(1330, System.Reflection.Assembly.GetExecutingAssembly())))) {
				builder.Append(Handler.GetValue<string>(112, System.Reflection.Assembly.GetExecutingAssembly()));
				continue;
			}
			if ((IsSpecialCharacter(c) || (c == ((char)Handler.GetValue<System.Int32>(177, System.Reflection.Assembly.GetExecutingAssembly()))))) {
				builder.Append((char)Handler.GetValue<System.Int32>(1330, System.Reflection.Assembly.GetExecutingAssembly()));
				builder.Append(c);
				builder.Append((char)Handler.GetValue<System.Int32>(1330, System.Reflection.Assembly.GetExecutingAssembly()));
				continue;
			}
			builder.Append(c);
		}
		return builder.ToString();
	}
    private static bool IsSpecialCharacter(char c) {
        return SpecialCharacters.IndexOf(c) >= 0;
    }
}
