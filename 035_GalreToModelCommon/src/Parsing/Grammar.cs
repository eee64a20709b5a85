/*
 * Reads a grammar text made of parameter lines, regex-defined terminals and BNF rules, giving each
 * distinct symbol an index. It then builds an SLR(1) table of shift, goto, reduce and accept
 * actions for each state. The constructor does both steps in order, so a Grammar is complete once
 * created; parse code then calls TryGetAction and GetExpectedSymbols with state numbers and
 * symbols. A terminal first seen before any pattern line names it goes to Literals. Any table cell
 * given two different actions throws InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GalreTo.Model.Common.Parsing
{
	/// <summary>
	/// A grammar read from its text form (see Resources/CFEL.cgt): terminals defined by regular
	/// expressions or written as quoted literals, and rules in BNF. The LR parse table is built
	/// when the grammar is read (SLR(1)); a grammar with conflicts is refused.
	/// </summary>
	internal sealed class Grammar
	{
		/// <summary>
		/// Keys are names, with "&lt;" prefixed for nonterminals, so a terminal and a nonterminal
		/// may share a name.
		/// </summary>
		private readonly Dictionary<string, Symbol> _symbolsByName = new Dictionary<string, Symbol>();
		/// <summary>
		/// Each symbol's position in this list is its Index, which is what the state tables are
		/// keyed on.
		/// </summary>
		private readonly List<Symbol> _symbols = new List<Symbol>();
		private readonly List<Rule> _rules = new List<Rule>();
		private readonly List<KeyValuePair<Symbol, Regex>> _patterns = new List<KeyValuePair<Symbol, Regex>>();
		private readonly List<Symbol> _literals = new List<Symbol>();
		/// <summary>
		/// Holds the names of pattern-defined terminals; a terminal added later under one of these
		/// names is not made a literal.
		/// </summary>
		private readonly HashSet<string> _patternNames = new HashSet<string>();
		/// <summary>
		/// Holds one dictionary per LR state, mapping a symbol index to an action and its target: a
		/// state for shift or goto, a rule index for reduce.
		/// </summary>
		private readonly List<Dictionary<int, KeyValuePair<LRAction, int>>> _states = new List<Dictionary<int, KeyValuePair<LRAction, int>>>();

		public Grammar(BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// This default holds until a "Case Sensitive" line; only pattern lines read after that
			// line pick up the new value.
			CaseSensitive = true;
			// EOF is added first, so it gets index 0; a terminal named EOF in the text resolves to
			// this same symbol.
			End = AddSymbol("EOF", SymbolType.End);
			string text = new StreamReader(reader.BaseStream, Encoding.UTF8).ReadToEnd();
			Read(text);
			BuildTable();
		}

		public bool CaseSensitive { get; private set; }

		public Symbol End { get; private set; }

		public Symbol StartSymbol { get; private set; }

		public IList<Rule> Rules
		{
			get { return _rules; }
		}

		internal IList<KeyValuePair<Symbol, Regex>> Patterns
		{
			get { return _patterns; }
		}

		internal IList<Symbol> Literals
		{
			get { return _literals; }
		}

		/// <summary>
		/// Gets the action for a state and a symbol; false when the symbol is not expected there.
		/// </summary>
		internal bool TryGetAction(int state, Symbol symbol, out LRAction action, out int target)
		{
			KeyValuePair<LRAction, int> entry;
			bool found = _states[state].TryGetValue(symbol.Index, out entry);
			action = found ? entry.Key : LRAction.Error;
			// When the lookup misses, the entry is the default, so target is 0.
			target = entry.Value;
			return found;
		}

		internal IEnumerable<Symbol> GetExpectedSymbols(int state)
		{
			// Expected symbols come in index order, which is the order of first appearance;
			// nonterminals are dropped.
			return _states[state].Keys.OrderBy(i => i).Select(i => _symbols[i]).Where(s => s.SymbolType != SymbolType.NonTerminal);
		}

		private Symbol AddSymbol(string name, SymbolType type)
		{
			string key = (type == SymbolType.NonTerminal ? "<" : "") + name;
			Symbol symbol;
			if (!_symbolsByName.TryGetValue(key, out symbol))
			{
				symbol = new Symbol(_symbols.Count, name, type);
				_symbols.Add(symbol);
				_symbolsByName.Add(key, symbol);
				if (type == SymbolType.Terminal && name.Length > 0 && !_patternNames.Contains(name))
					_literals.Add(symbol);
			}
			return symbol;
		}

		private void Read(string text)
		{
			Symbol current = null;
			foreach (string rawLine in text.Split('\n'))
			{
				string line = rawLine.Trim();
				// Blank lines and lines starting with '!' are skipped as comments.
				if (line.Length == 0 || line[0] == '!')
					continue;

				if (line.StartsWith("\""))
				{
					// "Parameter" = value
					int end = line.IndexOf('"', 1);
					string name = line.Substring(1, end - 1);
					// The value is the text after the '=' that follows the closing quote, trimmed
					// of spaces and single quotes; for example, "Start Symbol" = <Expr> yields
					// Expr.
					string value = line.Substring(line.IndexOf('=', end) + 1).Trim().Trim('\'');
					if (name == "Case Sensitive")
						CaseSensitive = string.Compare(value, "True", StringComparison.OrdinalIgnoreCase) == 0;
					else if (name == "Start Symbol")
						StartSymbol = AddSymbol(value.Trim('<', '>'), SymbolType.NonTerminal);
					continue;
				}

				// A '<' line opens rules for a new nonterminal; a '|' line adds another
				// alternative to the last one read.
				if (line[0] == '<' || line[0] == '|')
				{
					string body = line;
					if (line[0] == '<')
					{
						int def = line.IndexOf("::=", StringComparison.Ordinal);
						current = AddSymbol(line.Substring(1, line.IndexOf('>') - 1), SymbolType.NonTerminal);
						body = line.Substring(def + 3);
					}
					else
					{
						body = line.Substring(1);
					}

					List<Symbol> symbols = new List<Symbol>();
					// Each match is a <name> nonterminal, a 'quoted' terminal or a bare identifier
					// terminal; for example, <Expr> '+' Term gives Expr, +, Term.
					foreach (Match m in Regex.Matches(body, @"<([^>]+)>|'([^']+)'|([A-Za-z]\w*)"))
					{
						if (m.Groups[1].Success)
							symbols.Add(AddSymbol(m.Groups[1].Value, SymbolType.NonTerminal));
						else if (m.Groups[2].Success)
							symbols.Add(AddSymbol(m.Groups[2].Value, SymbolType.Terminal));
						else
							symbols.Add(AddSymbol(m.Groups[3].Value, SymbolType.Terminal));
					}

					// Because rules cannot be empty, every rule has a first symbol, which the
					// FIRST computation relies on.
					if (symbols.Count == 0)
						throw new InvalidDataException("Empty rule for " + current + ".");

					_rules.Add(new Rule(_rules.Count, current, symbols.ToArray()));
					continue;
				}

				// Terminal = /regular expression/
				int eq = line.IndexOf('=');
				string terminal = line.Substring(0, eq).Trim();
				string pattern = line.Substring(eq + 1).Trim();
				// This drops the delimiters, so /[0-9]+/ becomes [0-9]+.
				pattern = pattern.Substring(1, pattern.Length - 2);
				_patternNames.Add(terminal);
				Symbol symbol = AddSymbol(terminal, terminal == "Whitespace" ? SymbolType.WhiteSpace : SymbolType.Terminal);
				RegexOptions options = RegexOptions.CultureInvariant | (CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
				// The \G anchor makes a pattern match only at the position where matching starts.
				_patterns.Add(new KeyValuePair<Symbol, Regex>(symbol, new Regex(@"\G(?:" + pattern + ")", options)));
			}

			// With no Start Symbol parameter, the first rule's left side is used as the start
			// symbol.
			if (StartSymbol == null && _rules.Count > 0)
				StartSymbol = _rules[0].NonTerminal;
		}

		private void BuildTable()
		{
			// Augmented rule S' ::= <start>; its completed item accepts on EOF.
			Rule start = new Rule(-1, new Symbol(-1, "S'", SymbolType.NonTerminal), new[] { StartSymbol });
			List<Rule> rules = new List<Rule>(_rules) { start };

			Dictionary<Symbol, HashSet<Symbol>> first = new Dictionary<Symbol, HashSet<Symbol>>();
			Dictionary<Symbol, HashSet<Symbol>> follow = new Dictionary<Symbol, HashSet<Symbol>>();
			foreach (Symbol s in _symbols)
			{
				first[s] = s.SymbolType == SymbolType.NonTerminal ? new HashSet<Symbol>() : new HashSet<Symbol> { s };
				follow[s] = new HashSet<Symbol>();
			}
			// EOF may follow the start symbol.
			follow[StartSymbol].Add(End);

			// The loop repeats until no set grows. Taking FIRST from the first symbol alone is
			// enough because no rule is empty, so nothing derives the empty string.
			for (bool changed = true; changed; )
			{
				changed = false;
				foreach (Rule rule in _rules)
				{
					foreach (Symbol s in first[rule.Symbols[0]])
						changed |= first[rule.NonTerminal].Add(s);

					for (int i = 0; i < rule.Symbols.Length; i++)
					{
						// Each symbol's FOLLOW gets the FIRST of the next symbol, or the left
						// side's FOLLOW for the last symbol. ToList copies the set because, in a
						// rule like A ::= x A, it is the same set being added to.
						HashSet<Symbol> from = i + 1 < rule.Symbols.Length ? first[rule.Symbols[i + 1]] : follow[rule.NonTerminal];
						foreach (Symbol s in from.ToList())
							changed |= follow[rule.Symbols[i]].Add(s);
					}
				}
			}

			// Canonical LR(0) item sets; an item is (rule, dot).
			List<List<KeyValuePair<Rule, int>>> sets = new List<List<KeyValuePair<Rule, int>>>();
			Dictionary<string, int> index = new Dictionary<string, int>();
			Func<IEnumerable<KeyValuePair<Rule, int>>, int> getState = kernel =>
			{
				List<KeyValuePair<Rule, int>> items = Closure(kernel, rules);
				// Sorting the "rule.dot" items makes the same item set map to one state, however
				// it is reached.
				string key = string.Join(";", items.Select(it => it.Key.Index + "." + it.Value).OrderBy(k => k, StringComparer.Ordinal));
				int id;
				if (!index.TryGetValue(key, out id))
				{
					id = sets.Count;
					index.Add(key, id);
					sets.Add(items);
					_states.Add(new Dictionary<int, KeyValuePair<LRAction, int>>());
				}
				return id;
			};

			// State 0 is the closure of S' with the dot at position 0.
			getState(new[] { new KeyValuePair<Rule, int>(start, 0) });
			for (int state = 0; state < sets.Count; state++)
			{
				// Since sets grows while this loop runs, new states are processed in turn. Items
				// are grouped by the symbol after the dot, and each group advanced one position
				// forms a target kernel.
				foreach (IGrouping<Symbol, KeyValuePair<Rule, int>> group in sets[state].Where(it => it.Value < it.Key.Symbols.Length).GroupBy(it => it.Key.Symbols[it.Value]))
				{
					int target = getState(group.Select(it => new KeyValuePair<Rule, int>(it.Key, it.Value + 1)).ToList());
					SetAction(state, group.Key, group.Key.SymbolType == SymbolType.NonTerminal ? LRAction.Goto : LRAction.Shift, target);
				}

				foreach (KeyValuePair<Rule, int> item in sets[state].Where(it => it.Value == it.Key.Symbols.Length))
				{
					if (item.Key == start)
					{
						// The completed augmented item accepts on EOF only.
						SetAction(state, End, LRAction.Accept, 0);
						continue;
					}

					// For SLR, a reduce is set on every FOLLOW symbol of the left side; a clash
					// with a shift or another reduce throws.
					foreach (Symbol s in follow[item.Key.NonTerminal])
						SetAction(state, s, LRAction.Reduce, item.Key.Index);
				}
			}
		}

		private static List<KeyValuePair<Rule, int>> Closure(IEnumerable<KeyValuePair<Rule, int>> kernel, List<Rule> rules)
		{
			List<KeyValuePair<Rule, int>> items = new List<KeyValuePair<Rule, int>>(kernel);
			for (int i = 0; i < items.Count; i++)
			{
				KeyValuePair<Rule, int> item = items[i];
				// For a dot before a nonterminal, each of that nonterminal's rules is added with
				// the dot at 0. Added items are visited by this same loop, so the closure is
				// complete.
				if (item.Value >= item.Key.Symbols.Length || item.Key.Symbols[item.Value].SymbolType != SymbolType.NonTerminal)
					continue;

				foreach (Rule rule in rules.Where(r => r.NonTerminal == item.Key.Symbols[item.Value]))
				{
					KeyValuePair<Rule, int> added = new KeyValuePair<Rule, int>(rule, 0);
					if (!items.Contains(added))
						items.Add(added);
				}
			}
			return items;
		}

		private void SetAction(int state, Symbol symbol, LRAction action, int target)
		{
			KeyValuePair<LRAction, int> existing;
			// Setting the same action and target again is allowed; any other difference is a
			// conflict.
			if (_states[state].TryGetValue(symbol.Index, out existing) && (existing.Key != action || existing.Value != target))
				throw new InvalidDataException("Grammar conflict in state " + state + " on " + symbol + ".");

			_states[state][symbol.Index] = new KeyValuePair<LRAction, int>(action, target);
		}
	}
}
