using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GalreTo.Model.Common.Parsing
{
	/// <summary>
	/// An LR parser driven by a <see cref="Grammar"/>. Each call to <see cref="Parse"/> does one
	/// step and tells what happened, so the caller can attach its own syntax nodes to tokens read
	/// and to reductions.
	/// </summary>
	internal class Parser
	{
		private sealed class Token
		{
			public Symbol Symbol;
			public string Text;
			public object SyntaxNode;
			public int State;
			public int Line;
			public int Position;
		}

		private readonly Grammar _grammar;
		private readonly string _text;
		private readonly Stack<Token> _stack = new Stack<Token>();
		private int _offset;
		private int _line = 1;
		private int _lineStart;
		private Token _input;
		private Token _current;
		private Token[] _reduction;

		public Parser(TextReader reader, Grammar grammar)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			_grammar = grammar;
			_text = reader.ReadToEnd();
			_stack.Push(new Token());
		}

		/// <summary>
		/// Gets or sets whether rules made of a single nonterminal are passed through silently
		/// instead of being reported as reductions.
		/// </summary>
		public bool TrimReductions { get; set; }

		public Symbol TokenSymbol
		{
			get { return _current == null ? null : _current.Symbol; }
		}

		public string TokenString
		{
			get { return _current == null ? null : _current.Text; }
		}

		public string TokenText
		{
			get { return TokenString; }
		}

		public object TokenSyntaxNode
		{
			get { return _current == null ? null : _current.SyntaxNode; }
			set { _current.SyntaxNode = value; }
		}

		public Rule ReductionRule { get; private set; }

		public int ReductionCount
		{
			get { return _reduction == null ? 0 : _reduction.Length; }
		}

		public object GetReductionSyntaxNode(int index)
		{
			return _reduction[index].SyntaxNode;
		}

		/// <summary>
		/// Gets the line of the current token, from 1.
		/// </summary>
		public int LineNumber
		{
			get { return _current == null ? _line : _current.Line; }
		}

		/// <summary>
		/// Gets the position of the current token in its line, from 1.
		/// </summary>
		public int LinePosition
		{
			get { return _current == null ? 1 : _current.Position; }
		}

		/// <summary>
		/// Gets the terminals the parser could accept where the last syntax error occurred.
		/// </summary>
		public Symbol[] GetExpectedTokens()
		{
			return _grammar.GetExpectedSymbols(_stack.Peek().State).ToArray();
		}

		public ParseMessage Parse()
		{
			if (_grammar == null)
				return ParseMessage.NotLoadedError;

			for (; ; )
			{
				if (_input == null)
				{
					_input = ReadToken();
					_current = _input;
					if (_input.Symbol == null)
					{
						_input = null;
						return ParseMessage.LexicalError;
					}

					return ParseMessage.TokenRead;
				}

				LRAction action;
				int target;
				if (!_grammar.TryGetAction(_stack.Peek().State, _input.Symbol, out action, out target))
				{
					_current = _input;
					return ParseMessage.SyntaxError;
				}

				switch (action)
				{
					case LRAction.Accept:
						_current = _stack.Peek();
						return ParseMessage.Accept;

					case LRAction.Shift:
						_input.State = target;
						_stack.Push(_input);
						_input = null;
						break;

					case LRAction.Reduce:
						Rule rule = _grammar.Rules[target];
						Token head = new Token { Symbol = rule.NonTerminal };
						bool trim = TrimReductions && rule.Symbols.Length == 1 && rule.Symbols[0].SymbolType == SymbolType.NonTerminal;
						Token[] children = new Token[rule.Symbols.Length];
						for (int i = children.Length - 1; i >= 0; i--)
						{
							children[i] = _stack.Pop();
						}

						head.Line = children[0].Line;
						head.Position = children[0].Position;
						LRAction gotoAction;
						_grammar.TryGetAction(_stack.Peek().State, rule.NonTerminal, out gotoAction, out head.State);
						_stack.Push(head);
						if (trim)
						{
							head.SyntaxNode = children[0].SyntaxNode;
							break;
						}

						_reduction = children;
						ReductionRule = rule;
						_current = head;
						return ParseMessage.Reduction;

					default:
						return ParseMessage.InternalError;
				}
			}
		}

		/// <summary>
		/// Reads the next token, skipping white space. The longest match wins; on equal length a
		/// literal wins over a pattern. A token with no symbol marks a lexical error.
		/// </summary>
		private Token ReadToken()
		{
			for (; ; )
			{
				Token token = new Token { Line = _line, Position = _offset - _lineStart + 1 };
				if (_offset >= _text.Length)
				{
					token.Symbol = _grammar.End;
					token.Text = string.Empty;
					return token;
				}

				int length = 0;
				StringComparison comparison = _grammar.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
				foreach (Symbol literal in _grammar.Literals)
				{
					if (literal.Name.Length > length && string.Compare(_text, _offset, literal.Name, 0, literal.Name.Length, comparison) == 0)
					{
						length = literal.Name.Length;
						token.Symbol = literal;
					}
				}

				foreach (KeyValuePair<Symbol, Regex> pattern in _grammar.Patterns)
				{
					Match match = pattern.Value.Match(_text, _offset);
					if (match.Success && match.Length > length)
					{
						length = match.Length;
						token.Symbol = pattern.Key;
					}
				}

				if (token.Symbol == null)
				{
					token.Text = _text.Substring(_offset, 1);
					return token;
				}

				token.Text = _text.Substring(_offset, length);
				for (int i = _offset; i < _offset + length; i++)
				{
					if (_text[i] == '\n')
					{
						_line++;
						_lineStart = i + 1;
					}
				}

				_offset += length;
				if (token.Symbol.SymbolType != SymbolType.WhiteSpace)
					return token;
			}
		}
	}
}
