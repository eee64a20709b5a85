/*
 * Parses query text into an expression tree using a table-driven CombineParserVisitor. Its rule
 * tables are read once from an embedded resource and shared by every call. GetQueryExpressionTree
 * drives the parser loop. Terminal tokens are turned into identifier, literal or symbol-name
 * values as they are read. At each reduction, Reduce looks the rule name up in m_dictionaryMethod
 * and builds a node from the values the parser exposes through PeekToken, storing it in
 * CurrentReduction. On Accept, the final reduction is returned as the tree. IsValidExpression runs
 * the same parser as a quick yes/no check, and GetCombineErrors collects expected tokens for error
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GalreTo.Model.Code;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System.Reflection;

using GalreTo.Model.Common;

namespace GalreTo.Model.Parsing
{
	/// <summary>
	/// Stateless apart from two static fields: the lazily loaded rule tables and the rule-name
	/// lookup. These are shared across all parses, so the members can be used from several threads
	/// once the rules are loaded.
	/// </summary>
	internal class CombineParser
	{
		#region Fields
		/// <summary>
		/// Cached rule tables, filled on first use by the Rules property. They are never reset, so
		/// the resource chosen on that first load stays in use for the life of the process.
		/// </summary>
		private static CombineParserRules m_rules;
		/// <summary>
		/// Maps each reduced rule name (its first and last characters removed) to the case number
		/// handled in Reduce. The 61 entries are keyed 0 to 60 and match the 61 cases there one to
		/// one. A rule name missing from this map makes Reduce throw. The keys come from
		/// Handler.GetValue at type initialisation.
		/// </summary>
		private static readonly Dictionary<string, int> m_dictionaryMethod = new Dictionary<string, int>(61)
{
{ Handler.GetValue<string>(1108, Assembly.GetExecutingAssembly()), 0 },
{ Handler.GetValue<string>(2416, Assembly.GetExecutingAssembly()), 1 },
{ Handler.GetValue<string>(413, Assembly.GetExecutingAssembly()), 2 },
{ Handler.GetValue<string>(1566, Assembly.GetExecutingAssembly()), 3 },
{ Handler.GetValue<string>(2289, Assembly.GetExecutingAssembly()), 4 },
{ Handler.GetValue<string>(1354, Assembly.GetExecutingAssembly()), 5 },
{ Handler.GetValue<string>(2184, Assembly.GetExecutingAssembly()), 6 },
{ Handler.GetValue<string>(2683, Assembly.GetExecutingAssembly()), 7 },
{ Handler.GetValue<string>(466, Assembly.GetExecutingAssembly()), 8 },
{ Handler.GetValue<string>(2644, Assembly.GetExecutingAssembly()), 9 },
{ Handler.GetValue<string>(2199, Assembly.GetExecutingAssembly()), 10 },
{ Handler.GetValue<string>(3409, Assembly.GetExecutingAssembly()), 11 },
{ Handler.GetValue<string>(2340, Assembly.GetExecutingAssembly()), 12 },
{ Handler.GetValue<string>(340, Assembly.GetExecutingAssembly()), 13 },
{ Handler.GetValue<string>(2955, Assembly.GetExecutingAssembly()), 14 },
{ Handler.GetValue<string>(1579, Assembly.GetExecutingAssembly()), 15 },
{ Handler.GetValue<string>(2368, Assembly.GetExecutingAssembly()), 16 },
{ Handler.GetValue<string>(2214, Assembly.GetExecutingAssembly()), 17 },
{ Handler.GetValue<string>(1790, Assembly.GetExecutingAssembly()), 18 },
{ Handler.GetValue<string>(988, Assembly.GetExecutingAssembly()), 19 },
{ Handler.GetValue<string>(719, Assembly.GetExecutingAssembly()), 20 },
{ Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()), 21 },
{ Handler.GetValue<string>(1424, Assembly.GetExecutingAssembly()), 22 },
{ Handler.GetValue<string>(1738, Assembly.GetExecutingAssembly()), 23 },
{ Handler.GetValue<string>(3425, Assembly.GetExecutingAssembly()), 24 },
{ Handler.GetValue<string>(275, Assembly.GetExecutingAssembly()), 25 },
{ Handler.GetValue<string>(580, Assembly.GetExecutingAssembly()), 26 },
{ Handler.GetValue<string>(3157, Assembly.GetExecutingAssembly()), 27 },
{ Handler.GetValue<string>(1656, Assembly.GetExecutingAssembly()), 28 },
{ Handler.GetValue<string>(976, Assembly.GetExecutingAssembly()), 29 },
{ Handler.GetValue<string>(3180, Assembly.GetExecutingAssembly()), 30 },
{ Handler.GetValue<string>(1448, Assembly.GetExecutingAssembly()), 31 },
{ Handler.GetValue<string>(412, Assembly.GetExecutingAssembly()), 32 },
{ Handler.GetValue<string>(1070, Assembly.GetExecutingAssembly()), 33 },
{ Handler.GetValue<string>(1094, Assembly.GetExecutingAssembly()), 34 },
{ Handler.GetValue<string>(321, Assembly.GetExecutingAssembly()), 35 },
{ Handler.GetValue<string>(2707, Assembly.GetExecutingAssembly()), 36 },
{ Handler.GetValue<string>(3423, Assembly.GetExecutingAssembly()), 37 },
{ Handler.GetValue<string>(1064, Assembly.GetExecutingAssembly()), 38 },
{ Handler.GetValue<string>(1385, Assembly.GetExecutingAssembly()), 39 },
{ Handler.GetValue<string>(3287, Assembly.GetExecutingAssembly()), 40 },
{ Handler.GetValue<string>(314, Assembly.GetExecutingAssembly()), 41 },
{ Handler.GetValue<string>(1530, Assembly.GetExecutingAssembly()), 42 },
{ Handler.GetValue<string>(957, Assembly.GetExecutingAssembly()), 43 },
{ Handler.GetValue<string>(2266, Assembly.GetExecutingAssembly()), 44 },
{ Handler.GetValue<string>(2073, Assembly.GetExecutingAssembly()), 45 },
{ Handler.GetValue<string>(1681, Assembly.GetExecutingAssembly()), 46 },
{ Handler.GetValue<string>(2588, Assembly.GetExecutingAssembly()), 47 },
{ Handler.GetValue<string>(3155, Assembly.GetExecutingAssembly()), 48 },
{ Handler.GetValue<string>(2948, Assembly.GetExecutingAssembly()), 49 },
{ Handler.GetValue<string>(1101, Assembly.GetExecutingAssembly()), 50 },
{ Handler.GetValue<string>(2007, Assembly.GetExecutingAssembly()), 51 },
{ Handler.GetValue<string>(2990, Assembly.GetExecutingAssembly()), 52 },
{ Handler.GetValue<string>(502, Assembly.GetExecutingAssembly()), 53 },
{ Handler.GetValue<string>(1616, Assembly.GetExecutingAssembly()), 54 },
{ Handler.GetValue<string>(2106, Assembly.GetExecutingAssembly()), 55 },
{ Handler.GetValue<string>(1491, Assembly.GetExecutingAssembly()), 56 },
{ Handler.GetValue<string>(3218, Assembly.GetExecutingAssembly()), 57 },
{ Handler.GetValue<string>(1822, Assembly.GetExecutingAssembly()), 58 },
{ Handler.GetValue<string>(1171, Assembly.GetExecutingAssembly()), 59 },
{ Handler.GetValue<string>(3397, Assembly.GetExecutingAssembly()), 60 }
};
		#endregion

		#region Internal static methods

		/// <summary>
		/// Loads the parser rule tables lazily, using a null check, then a lock, then a second null
		/// check. Concurrent first callers therefore build the tables only once, and later calls
		/// skip the lock entirely.
		/// </summary>
		static CombineParserRules Rules
		{
			get
			{
				if (m_rules == null)
				{
					// The lock is taken on the CombineParser type object, so this load is
					// serialised against any other code locking the same Type instance.
					lock (typeof(CombineParser))
					{
						// The second check is needed because another thread may have finished
						// loading while this one waited for the lock.
						if (m_rules == null)
						{
							// The resource name is the executing assembly's simple name plus one
							// of two suffixes. The suffix is picked by
							// Project.CfqlAllowsNonLatinCharacters as it stands at first load;
							// changing that flag later has no effect, because the result is
							// cached.
							string r = Project.CfqlAllowsNonLatinCharacters ? Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(1691, Assembly.GetExecutingAssembly()) : Assembly.GetExecutingAssembly().GetName().Name + Handler.GetValue<string>(740, Assembly.GetExecutingAssembly());
							using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(r))
							{
								// A missing resource stream raises CodeFluentException naming both
								// the resource and the assembly's full name. m_rules then stays
								// null, and the next call tries the load again.
								if (stream == null)
									throw new GalreTo.Model.Common.CodeFluentException(Strings.Format(Handler.GetValue<string>(3015, Assembly.GetExecutingAssembly()), r, Assembly.GetExecutingAssembly().FullName));

								using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
								{
									// m_rules is assigned only after the CombineParserRules
									// constructor returns. If that constructor throws, the field
									// stays null and no partly built table is published.
									m_rules = new CombineParserRules(reader);
								}
							}
						}
					}
				}
				return m_rules;
			}
		}

		/// <summary>
		/// Collects the text of each expected token reported by the parser at its current error
		/// position, for attaching to parser exceptions. Null entries are skipped, and a null array
		/// gives an empty result.
		/// </summary>
		internal static string[] GetCombineErrors(CombineParserVisitor parser)
		{
			List<string> errors = new List<string>();
			// Any exception while listing tokens is swallowed. The strings gathered up to that
			// point are still returned.
			try
			{
				Token[] l = parser.ListExpectedTokens();
				if (l != null)
				{
					foreach (Token t in l)
					{
						if (t == null)
							continue;
						errors.Add(t.ToString());
					}
				}
			}
			catch
			{
			}
			return errors.ToArray();
		}		

		/// <summary>
		/// Reports whether the text parses far enough to reduce one of two particular rules. It
		/// does not build or return a tree; the parser loop stops at the first such reduction.
		/// </summary>
		internal static bool IsValidExpression(string expression)
		{
			// Null or empty text is rejected before any parser or rule table is created, so this
			// case never triggers the resource load.
			if (string.IsNullOrEmpty(expression))
				return false;

			using (System.IO.StringReader reader = new System.IO.StringReader(expression))
			{
				CombineParserVisitor parser = new CombineParserVisitor(reader, Rules);
				// Case-insensitive matching is set here exactly as in GetQueryExpressionTree, so
				// both methods accept the same spellings of keywords.
				parser.IsCaseInsensitive = true;
				try
				{
					// Loops until a reduction of interest, an end state or an error appears. Token
					// reads and other states fall through the switch and keep the loop going.
					for (; ; )
					{
						CombineTokenType tokenType = parser.GetNextTokenType();
						switch (tokenType)
						{
							case CombineTokenType.Reduction:
								{
									// Strips the first and last character of the rule name to get
									// the same form used as keys in m_dictionaryMethod. For
									// example, a five-character name keeps its middle three. A
									// name shorter than two characters throws here, and the catch
									// below turns that into false.
									string value = parser.CurrentRule.Name.Substring(1, parser.CurrentRule.Name.Length - 2);
									// These two lookup keys are the same ones stored in
									// m_dictionaryMethod for case numbers 50 and 57.
									if (value == Handler.GetValue<string>(1101, Assembly.GetExecutingAssembly()) || value == Handler.GetValue<string>(3218, Assembly.GetExecutingAssembly()))
										return true;
								}
								break;

							// Reaching Accept without having seen either rule also counts as
							// invalid, as do all error states.
							case CombineTokenType.None:
							case CombineTokenType.Accept:
							case CombineTokenType.NotLoadedError:
							case CombineTokenType.LexicalError:
							case CombineTokenType.SyntaxError:
							case CombineTokenType.CommentError:
							case CombineTokenType.InternalError:
								return false;
						}
					}
				}
				catch
				{
					// Any exception from the parser or rule loading, including a missing resource,
					// is reported as false rather than propagated.
					return false;
				}
			}
		}

		/// <summary>
		/// Parses a query for an entity and returns the accepted expression tree. On a parse error
		/// it either throws, when throwError is true, or hands the exception to Project.Throw and
		/// returns null. Casts inside Reduce that fail are not caught here and propagate to the
		/// caller.
		/// </summary>
		internal static ExpressionElement GetQueryExpressionTree(Entity entity, string query, bool throwError)
		{
			// Both arguments are checked before the parser or rule tables are touched. query is
			// checked first.
			if (query == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()));
			if (entity == null)
				throw new ArgumentNullException(Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));

			using (System.IO.StringReader reader = new System.IO.StringReader(query))
			{
				CodeFluentException e;
				// A new parser is created per call. Only the rule tables are shared between calls.
				CombineParserVisitor parser = new CombineParserVisitor(reader, Rules);
				parser.IsCaseInsensitive = true;
				// Cases that end in continue restart this loop. Error cases end in break, which
				// leaves only the switch and falls through to the throw-or-report code at the
				// bottom.
				for (; ; )
				{
					CombineTokenType c = parser.GetNextTokenType();
					switch (c)
					{
						// The object built by the last reduction becomes the result. It must be an
						// ExpressionElement, or the cast throws InvalidCastException.
						case CombineTokenType.Accept:
							return (ExpressionElement)parser.CurrentReduction;

						// These states are treated as internal failures. They throw
						// CodeFluentInternalException regardless of throwError.
						case CombineTokenType.None:
						case CombineTokenType.NotLoadedError:
						case CombineTokenType.InternalError:
							throw new CodeFluentInternalException();

						// Each parser error builds the exception with the parser's line and column
						// and the expected-token list. The exception is not thrown yet; throwError
						// decides what happens to it below the switch.
						case CombineTokenType.CommentError:
							e = new CodeFluentParserException(Strings.Get(Handler.GetValue<string>(3077, Assembly.GetExecutingAssembly())), parser.Line, parser.Column, GetCombineErrors(parser));
							break;

						case CombineTokenType.LexicalError:
							e = new CodeFluentParserException(Strings.Format(Handler.GetValue<string>(1826, Assembly.GetExecutingAssembly()), parser.Line, parser.ErrorText), parser.Line, parser.Column, GetCombineErrors(parser));
							break;

						// Builds a readable list of expected tokens for the message. Each token's
						// text is enclosed in the same delimiter string on both sides. Entries are
						// joined with a separator string that is emitted before every entry except
						// the first, so there is no leading or trailing separator.
						case CombineTokenType.SyntaxError:
							{
								StringBuilder expected = new StringBuilder();
								bool first = true;
								foreach (Token t in parser.ListExpectedTokens())
								{
									if (t == null)
										continue;

									if (!first)
										expected.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
									else
										first = false;
									expected.Append(Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
									expected.Append(t.ToString());
									expected.Append(Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
								}
								// Unlike the other errors, the syntax error carries the entity and
								// the full query text, as well as the expected-token list.
								e = new CodeFluentParserException(entity, Strings.FormatDetailed(Handler.GetValue<string>(574, Assembly.GetExecutingAssembly()), parser.Line, parser.Column, query, expected.ToString()), parser.Line, parser.Column, GetCombineErrors(parser));
							}
							break;

						// Each terminal token read is turned into a value that later reductions
						// read through PeekToken. Non-terminals are skipped.
						case CombineTokenType.TokenRead:
							if (parser.CurrentSymbol.Kind != SymbolKind.Terminal)
								continue;

							// Identifier tokens become IdentifierExpression. Two number-like
							// symbols are tried as ulong, and one symbol as double. A string-like
							// symbol has its first and last character cut off, so a
							// three-character token keeps its middle one. A date-like symbol is
							// tried as DateTime. Any other terminal stores its symbol name as a
							// plain string, which is why Reduce later casts operator positions to
							// string or compares their ToString.
							if (parser.CurrentSymbol.Name == Handler.GetValue<string>(2142, Assembly.GetExecutingAssembly()))
								parser.CurrentReduction = new IdentifierExpression(parser.CurrentText);
							else if (parser.CurrentSymbol.Name == Handler.GetValue<string>(1923, Assembly.GetExecutingAssembly()) || parser.CurrentSymbol.Name == Handler.GetValue<string>(1772, Assembly.GetExecutingAssembly()))
							{
								ulong ul;
								// If parsing fails, the raw text is kept as a string literal. For
								// example, 18446744073709551616, one past ulong's maximum, stays a
								// string, and negative text fails the ulong parse too.
								if (ConvertUtilities.TryParse<ulong>(parser.CurrentText, out ul))
									parser.CurrentReduction = new LiteralExpression(ul);
								else
									parser.CurrentReduction = new LiteralExpression(parser.CurrentText);
							}
							else if (parser.CurrentSymbol.Name == Handler.GetValue<string>(2500, Assembly.GetExecutingAssembly()))
								parser.CurrentReduction = new LiteralExpression(parser.CurrentText.Substring(1, parser.CurrentText.Length - 2));
							else if (parser.CurrentSymbol.Name == Handler.GetValue<string>(477, Assembly.GetExecutingAssembly()))
							{
								double dbl;
								// Text that does not parse as a double is kept as a string
								// literal, just like the integer case.
								if (ConvertUtilities.TryParse<double>(parser.CurrentText, out dbl))
									parser.CurrentReduction = new LiteralExpression(dbl);
								else
									parser.CurrentReduction = new LiteralExpression(parser.CurrentText);
							}
							else if (parser.CurrentSymbol.Name == Handler.GetValue<string>(1067, Assembly.GetExecutingAssembly()))
							{
								DateTime dt;
								// The DateTime parse follows the same pattern: a failed parse
								// falls back to a string literal holding the raw text.
								if (ConvertUtilities.TryParse<DateTime>(parser.CurrentText, out dt))
									parser.CurrentReduction = new LiteralExpression(dt);
								else
									parser.CurrentReduction = new LiteralExpression(parser.CurrentText);
							}
							else
								parser.CurrentReduction = parser.CurrentSymbol.Name;
							continue;

						case CombineTokenType.Reduction:
							// Reduce replaces CurrentReduction with the node for the rule just
							// matched. The c argument is passed in but not read by Reduce.
							Reduce(entity, parser, c);
							continue;

						default:
							continue;
					}

					// Project.Throw decides what to do with the error for this entity's project.
					// If it returns normally, this method returns null.
					if (throwError)
						throw e;

					Project.Throw(entity.Project, e);
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the Name of an IdentifierExpression, or null for any other object, including
		/// null.
		/// </summary>
		static string GetTokenValue(object valueObject)
		{
			IdentifierExpression l = valueObject as IdentifierExpression;
			if (l == null)
				return null;
			return l.Name;

		}

		/// <summary>
		/// Normalises the value at position 1 into an ExpressionList. A QualifiedIdentifier becomes
		/// a one-element list, and an existing ExpressionList is returned as is. Null gives null.
		/// Any other object is wrapped as a QualifiedIdentifier pairing its ToString with its
		/// runtime type's full name. For example, a symbol-name string "abc" becomes ("abc",
		/// "System.String").
		/// </summary>
		static ExpressionList GetIdentifierList(CombineParserVisitor parser)
		{
			ExpressionList l;
			QualifiedIdentifier i = parser.PeekToken(1) as QualifiedIdentifier;
			if (i != null)
			{
				l = new ExpressionList();
				l.Add(i);
			}
			else
			{
				object o = parser.PeekToken(1);
				l = o as ExpressionList;
				if (l == null && o != null)
				{
					l = new ExpressionList();
					l.Add(new QualifiedIdentifier(new IdentifierExpression(o.ToString()), new IdentifierExpression(o.GetType().FullName)));
				}
			}
			return l;
		}
		#endregion

		#region Productions

		/// <summary>
		/// Builds the node for one grammar reduction. The rule name is mapped to a case through
		/// m_dictionaryMethod, and the rule's values are read with PeekToken(position) and
		/// ReduceCount. The result goes into parser.CurrentReduction. Cases that return before
		/// assigning leave CurrentReduction unchanged. Casts assume the grammar puts the expected
		/// node types at each position; a mismatch throws InvalidCastException.
		/// </summary>
		static void Reduce(Entity entity, CombineParserVisitor parser, CombineTokenType tokenType)
		{
			// Same name trimming as in IsValidExpression: the first and last character are dropped
			// before the lookup.
			string ruleName = parser.CurrentRule.Name.Substring(1, parser.CurrentRule.Name.Length - 2);
			int index;
			if (m_dictionaryMethod.TryGetValue(ruleName, out index))
			{
				switch (index)
				{
					case 0:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Passes the identifier at position 0 through. If the rule has more than one
					// value, the identifier is also marked as escaped.
					case 1:
						parser.CurrentReduction = parser.PeekToken(0);
						if (parser.ReduceCount <= 1)
							return;
						((IdentifierExpression)parser.CurrentReduction).IsEscaped = true;
						return;

					// One value gives a QualifiedIdentifier with a null second part. With two or
					// more values, position 1 becomes the first constructor argument and position
					// 0 the second.
					case 2:
					case 3:
						if (parser.ReduceCount == 1)
							parser.CurrentReduction = new QualifiedIdentifier((IdentifierExpression)parser.PeekToken(0), null);
						else
							parser.CurrentReduction = new QualifiedIdentifier((IdentifierExpression)parser.PeekToken(1), (IdentifierExpression)parser.PeekToken(0));
						return;

					// Passes position 1 through when there is more than one value, and position 0
					// when there is exactly one. An empty rule leaves CurrentReduction unchanged.
					case 4:
						if (parser.ReduceCount > 1)
						{
							parser.CurrentReduction = parser.PeekToken(1);
							return;
						}
						if (parser.ReduceCount != 1)
							return;
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Flattens the rule into one list. QualifiedIdentifier values are added, and
					// nested ExpressionLists are spliced in. For example, [a, ",", [b, c]] becomes
					// [a, b, c], since the separator string is neither type and is skipped.
					case 5:
						{
							ExpressionList l = new ExpressionList();
							for (int i = 0; i < parser.ReduceCount; ++i)
							{
								QualifiedIdentifier q = parser.PeekToken(i) as QualifiedIdentifier;
								if (q != null)
									l.Add(q);
								else
								{
									ExpressionList list = parser.PeekToken(i) as ExpressionList;
									if (list != null)
										l.AddRange(list);
								}
							}
							parser.CurrentReduction = l;
							return;
						}

					// Produces the bool that case 7 reads at position 1. An empty rule yields
					// true. Otherwise the result is whether the symbol name at position 0 equals
					// one particular string.
					case 6:
						if (parser.ReduceCount == 0)
						{
							parser.CurrentReduction = true;
							return;
						}
						parser.CurrentReduction = parser.PeekToken(0).ToString() == Handler.GetValue<string>(1548, Assembly.GetExecutingAssembly());
						return;

					// Builds an OrderByExpression from the identifier at position 0 and the bool
					// at position 1. When there are more than three values, the list already built
					// for the remainder at position 3 is appended after it.
					case 7:
						{
							ExpressionList l = new ExpressionList();
							l.Add(new OrderByExpression((IdentifierExpression)parser.PeekToken(0), (bool)parser.PeekToken(1)));
							if (parser.ReduceCount > 3)
							{
								ExpressionList rest = parser.PeekToken(3) as ExpressionList;
								if (rest != null)
									l.AddRange(rest);
							}
							parser.CurrentReduction = l;
							return;
						}

					// Passes position 2 through only when the rule has at least three values.
					// Otherwise CurrentReduction is left as it was.
					case 8:
						if (parser.ReduceCount <= 2)
							return;
						parser.CurrentReduction = parser.PeekToken(2);
						return;

					case 9:
						if (parser.ReduceCount <= 1)
							return;
						parser.CurrentReduction = parser.PeekToken(1);
						return;

					// Starts a list with the identifier at position 0. When there are more than
					// two values, the list at position 2 is appended, so chained rules flatten
					// into one list.
					case 10:
						{
							ExpressionList l = new ExpressionList();
							l.Add((IdentifierExpression)parser.PeekToken(0));
							if (parser.ReduceCount > 2)
							{
								ExpressionList rest = parser.PeekToken(2) as ExpressionList;
								if (rest != null)
									l.AddRange(rest);
							}
							parser.CurrentReduction = l;
							return;
						}

					case 11:
					case 12:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Wraps the expression at position 0 in a MemberExpression, which case 14 then
					// collects.
					case 13:
						parser.CurrentReduction = new MemberExpression((LogicalExpression)parser.PeekToken(0));
						return;

					// Same flattening as case 5, but for MemberExpression values.
					case 14:
						{
							ExpressionList l = new ExpressionList();
							for (int i = 0; i < parser.ReduceCount; ++i)
							{
								MemberExpression q = parser.PeekToken(i) as MemberExpression;
								if (q != null)
									l.Add(q);
								else
								{
									ExpressionList list = parser.PeekToken(i) as ExpressionList;
									if (list != null)
										l.AddRange(list);
								}
							}
							parser.CurrentReduction = l;
							return;
						}

					// Same flattening as case 5, but for ObjectMemberExpression values.
					case 15:
						{
							ExpressionList l = new ExpressionList();
							for (int i = 0; i < parser.ReduceCount; ++i)
							{
								ObjectMemberExpression q = parser.PeekToken(i) as ObjectMemberExpression;
								if (q != null)
									l.Add(q);
								else
								{
									ExpressionList list = parser.PeekToken(i) as ExpressionList;
									if (list != null)
										l.AddRange(list);
								}
							}
							parser.CurrentReduction = l;
							return;
						}

					// Builds an ObjectMemberExpression from the expression at position 1 and the
					// value at position 3. That value is wrapped in a one-element list if it is
					// not already a list. When there are more than four values, position 5 is
					// normalised the same way and passed as the third argument; otherwise that
					// argument is null.
					case 16:
						{
							ExpressionList l1 = parser.PeekToken(3) as ExpressionList;
							if (l1 == null)
							{
								l1 = new ExpressionList();
								l1.Add((ExpressionElement)parser.PeekToken(3));
							}

							if (parser.ReduceCount > 4)
							{
								ExpressionList l2 = parser.PeekToken(5) as ExpressionList;
								if (l2 == null)
								{
									l2 = new ExpressionList();
									l2.Add((ExpressionElement)parser.PeekToken(5));
								}
								parser.CurrentReduction = new ObjectMemberExpression((LogicalExpression)parser.PeekToken(1), l1, l2);
							}
							else
								parser.CurrentReduction = new ObjectMemberExpression((LogicalExpression)parser.PeekToken(1), l1, null);
							return;
						}

					// Pairs the identifier list from position 1 with the ExpressionList at
					// position 2.
					case 17:
						parser.CurrentReduction = new CompositeExpression(GetIdentifierList(parser), (ExpressionList)parser.PeekToken(2));
						return;

					// Position 0 holds the operator's symbol name, and GetIdentifierList reads the
					// target at position 1.
					case 18:
						{
							// isEqual == true means == else !=
							bool isEqual = parser.PeekToken(0).ToString() == Handler.GetValue<string>(2780, Assembly.GetExecutingAssembly());
							ExpressionList l = GetIdentifierList(parser);

							bool isType = false;
							// When position 2 holds a LogicalExpression whose element type matches
							// the value case 50 passes to its constructor, the short form is used.
							// Otherwise positions 2 to 5 are passed to the long form.
							if (parser.ReduceCount > 2)
							{
								LogicalExpression l1 = parser.PeekToken(2) as LogicalExpression;
								isType = (l1 != null && (int)l1.ElementType == Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()));
							}

							if (!isType)
							{
								parser.CurrentReduction = new QueryTypeExpression(isEqual, l, (ExpressionList)parser.PeekToken(2), (LogicalExpression)parser.PeekToken(3), (ExpressionList)parser.PeekToken(4), GetTokenValue(parser.PeekToken(5)));
							}
							else
							{
								// In the short form, the identifier name at position 3 is used if
								// one is present, and null otherwise.
								string s = null;
								if (parser.ReduceCount > 3)
								{
									IdentifierExpression l4 = parser.PeekToken(3) as IdentifierExpression;
									if (l4 != null)
										s = l4.Name;
								}
								parser.CurrentReduction = new QueryTypeExpression(isEqual, l, s);
							}
							return;
						}

					// With more than one value, applies Not to position 1 with a null left
					// operand. A single value passes position 0 through.
					case 19:
						if (parser.ReduceCount > 1)
							parser.CurrentReduction = new LogicalExpression(null, GalreTo.Model.Code.ExpressionType.Not, (LogicalExpression)parser.PeekToken(1));
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// With more than one value, combines positions 0 and 2 with And; position 1 is
					// not read. A single value passes position 0 through.
					case 20:
						if (parser.ReduceCount > 1)
							parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.And, (LogicalExpression)parser.PeekToken(2));
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// Or is handled the same way as And: positions 0 and 2 combined when there is
					// more than one value, otherwise position 0 passed through.
					case 21:
						if (parser.ReduceCount > 1)
							parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.Or, (LogicalExpression)parser.PeekToken(2));
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// Passes the value at position 1 through and ignores the values on either side
					// of it.
					case 22:
						parser.CurrentReduction = parser.PeekToken(1);
						return;

					// Collects LogicalExpression values and the contents of nested ExpressionLists
					// into BooleanElements, in position order. Values of other types are skipped.
					case 23:
						{
							ConditionalExpression l = new ConditionalExpression();
							for (int i = 0; i < parser.ReduceCount; ++i)
							{
								LogicalExpression b = parser.PeekToken(i) as LogicalExpression;
								if (b != null)
									l.BooleanElements.Add(b);
								else
								{
									ExpressionList o = parser.PeekToken(i) as ExpressionList;
									if (o != null)
										l.BooleanElements.AddRange(o);
								}
							}
							parser.CurrentReduction = l;
							return;
						}

					// Cases 24 and 26 to 29 combine positions 0 and 2 with an operator type read
					// through Handler. Position 1 is not read.
					case 24:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
						return;

					case 25:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					case 26:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1318, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
						return;

					case 27:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2944, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
						return;

					case 28:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2314, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
						return;

					case 29:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(791, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
						return;

					// Builds an Exists node over position 0 with a null right operand.
					case 30:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.Exists, null);
						return;

					// Position 1 is the operator's symbol name, which is matched by prefix,
					// ignoring case. All three branches build the same operator type and differ
					// only in how the right operand is found.
					case 31:
						{
							string opcode = (string)parser.PeekToken(1);
							LogicalExpression l;
							if (opcode.StartsWith(Handler.GetValue<string>(516, Assembly.GetExecutingAssembly()), StringComparison.InvariantCultureIgnoreCase))
							{
								// If position 2 is still a plain symbol-name string, the operand
								// is taken from position 3; otherwise it is taken from position 2.
								object end = parser.PeekToken(2);
								LogicalExpression left;
								if (end is string)
									left = (LogicalExpression)parser.PeekToken(3);
								else
									left = (LogicalExpression)parser.PeekToken(2);

								// Identifiers and parameters are wrapped in a LogicalExpression
								// that joins them to a fixed string literal. A string literal
								// instead gets that same text appended to its value. Literals with
								// non-string values, and other node types, are left unchanged.
								IdentifierExpression ident = (object)left as IdentifierExpression;
								if (ident != null)
									left = new LogicalExpression(left, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1689, Assembly.GetExecutingAssembly()), new LiteralExpression(Handler.GetValue<string>(645, Assembly.GetExecutingAssembly())));
								else
								{
									LiteralExpression lit = (object)left as LiteralExpression;
									if (lit != null)
									{
										string s = lit.Value as string;
										if (s != null)
											left = new LiteralExpression(s + Handler.GetValue<string>(645, Assembly.GetExecutingAssembly()));
									}
									else
									{
										ParameterExpression p = (object)left as ParameterExpression;
										if (p != null)
											left = new LogicalExpression(left, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1689, Assembly.GetExecutingAssembly()), new LiteralExpression(Handler.GetValue<string>(645, Assembly.GetExecutingAssembly())));
									}
								}
								l = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), left);
							}
							else if (opcode.StartsWith(Handler.GetValue<string>(2864, Assembly.GetExecutingAssembly()), StringComparison.InvariantCultureIgnoreCase))
							{
								// For this prefix, the right operand is always read from position
								// 3.
								l = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(3));
							}
							else
							{
								l = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(2));
							}
							parser.CurrentReduction = l;
							return;
						}

					// Cases 32 to 37 read the right operand from the last position, so the same
					// code handles operators that take one or more tokens. With four values, for
					// example, position 3 is used.
					case 32:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.Equals, (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 33:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.NotEquals, (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 34:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.IsGreaterThan, (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 35:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.IsGreaterThanOrEqualTo, (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 36:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), GalreTo.Model.Code.ExpressionType.IsLesserThan, (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 37:
						parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(749, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(parser.ReduceCount - 1));
						return;

					case 38:
						if (parser.ReduceCount > 1)
						{
							// Chooses between two operator types by whether the symbol name at
							// position 1 equals one particular string. A single value passes
							// position 0 through.
							string opcode = (string)parser.PeekToken(1);
							GalreTo.Model.Code.ExpressionType type = opcode == Handler.GetValue<string>(2752, Assembly.GetExecutingAssembly()) ? (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1689, Assembly.GetExecutingAssembly()) : (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1557, Assembly.GetExecutingAssembly());
							parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), type, (LogicalExpression)parser.PeekToken(2));
						}
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					case 39:
						if (parser.ReduceCount > 1)
						{
							string opcode = (string)parser.PeekToken(1);
							// Works like case 38, but with a different operator string and a
							// different pair of operator types.
							GalreTo.Model.Code.ExpressionType type = opcode == Handler.GetValue<string>(2943, Assembly.GetExecutingAssembly()) ? (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2907, Assembly.GetExecutingAssembly()) : (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1238, Assembly.GetExecutingAssembly());
							parser.CurrentReduction = new LogicalExpression((LogicalExpression)parser.PeekToken(0), type, (LogicalExpression)parser.PeekToken(2));
						}
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// With more than one value, builds a unary node over position 1 with a null
					// left operand. A single value passes position 0 through.
					case 40:
						if (parser.ReduceCount > 1)
							parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						else
							parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// Wraps the identifier at position 1 in a ParameterExpression; position 0 is
					// not read.
					case 41:
						parser.CurrentReduction = new ParameterExpression((IdentifierExpression)parser.PeekToken(1));
						return;

					// Position 0 must be a symbol-name string stored at TokenRead, which becomes a
					// string literal here.
					case 42:
						parser.CurrentReduction = new LiteralExpression((string)parser.PeekToken(0));
						return;

					case 43:
						parser.CurrentReduction = (LogicalExpression)parser.PeekToken(0);
						return;

					// Passes position 1 through only when there are at least two values.
					case 44:
						if (parser.ReduceCount <= 1)
							return;
						parser.CurrentReduction = parser.PeekToken(1);
						return;

					// Cases 45 to 49 build unary nodes over position 1 with a null left operand.
					// Each uses its own operator type read through Handler.
					case 45:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(649, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						return;

					case 46:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1219, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						return;

					case 47:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(1838, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						return;

					case 48:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(2276, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						return;

					case 49:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(774, Assembly.GetExecutingAssembly()), (LogicalExpression)parser.PeekToken(1));
						return;

					// Builds a marker node with no operands. Cases 18, 52, 54 and 56 detect this
					// marker at position 2 by comparing its element type with the same value.
					case 50:
						parser.CurrentReduction = new LogicalExpression(null, (GalreTo.Model.Code.ExpressionType)Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()), null);
						return;

					case 51:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Identifier list from position 1. With more than two values, a marker at
					// position 2 selects the form that takes an optional identifier name from
					// position 3; otherwise positions 2 to 4 are passed. With two or fewer values,
					// every optional part is null.
					case 52:
						{
							ExpressionList l = GetIdentifierList(parser);
							if (parser.ReduceCount > 2)
							{
								LogicalExpression l1 = parser.PeekToken(2) as LogicalExpression;
								if (l1 != null && (int)l1.ElementType == Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()))
								{
									string path = null;
									if (parser.ReduceCount > 3)
									{
										IdentifierExpression slit2 = parser.PeekToken(3) as IdentifierExpression;
										if (slit2 != null)
											path = slit2.Name;
									}
									parser.CurrentReduction = new IdentWithExpression(l, path);
								}
								else
									parser.CurrentReduction = new IdentWithExpression(l, (ExpressionList)parser.PeekToken(2), (LogicalExpression)parser.PeekToken(3), GetTokenValue(parser.PeekToken(4)));
							}
							else
								parser.CurrentReduction = new IdentWithExpression(l, null, null, null);
							return;
						}

					case 53:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Follows the same pattern as case 52, but the long form also takes the list
					// at position 4 and the identifier name at position 5.
					case 54:
						{
							ExpressionList l = GetIdentifierList(parser);
							if (parser.ReduceCount > 2)
							{
								LogicalExpression l1 = parser.PeekToken(2) as LogicalExpression;
								if (l1 != null && (int)l1.ElementType == Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()))
								{
									string path = null;
									if (parser.ReduceCount > 3)
									{
										IdentifierExpression slit2 = parser.PeekToken(3) as IdentifierExpression;
										if (slit2 != null)
											path = slit2.Name;
									}
									parser.CurrentReduction = new FromIdentExpression(l, path);
								}
								else
									parser.CurrentReduction = new FromIdentExpression(l, (ExpressionList)parser.PeekToken(2), (LogicalExpression)parser.PeekToken(3), (ExpressionList)parser.PeekToken(4), GetTokenValue(parser.PeekToken(5)));
							}
							else
								parser.CurrentReduction = new FromIdentExpression(l, null, null, null, null);
							return;
						}

					case 55:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Follows the same pattern as case 52, building IdentIntoExpression instead.
					case 56:
						{
							ExpressionList l = GetIdentifierList(parser);
							if (parser.ReduceCount > 2)
							{
								LogicalExpression l1 = parser.PeekToken(2) as LogicalExpression;
								if (l1 != null && (int)l1.ElementType == Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()))
								{
									string path = null;
									if (parser.ReduceCount > 3)
									{
										IdentifierExpression slit2 = parser.PeekToken(3) as IdentifierExpression;
										if (slit2 != null)
											path = slit2.Name;
									}
									parser.CurrentReduction = new IdentIntoExpression(l, path);
								}
								else
									parser.CurrentReduction = new IdentIntoExpression(l, (ExpressionList)parser.PeekToken(2), (LogicalExpression)parser.PeekToken(3), GetTokenValue(parser.PeekToken(4)));
							}
							else
								parser.CurrentReduction = new IdentIntoExpression(l, null, null, null);
							return;
						}

					case 57:
						parser.CurrentReduction = parser.PeekToken(0);
						return;

					// Builds a QuerySetExpression from the identifier list at position 1 and the
					// name at position 2. The name is null when that position is missing or is not
					// an identifier.
					case 58:
						{
							ExpressionList l = GetIdentifierList(parser);
							string s = null;
							if (parser.ReduceCount > 2)
							{
								IdentifierExpression slit = parser.PeekToken(2) as IdentifierExpression;
								if (slit != null)
									s = slit.Name;
							}
							parser.CurrentReduction = new QuerySetExpression(l, s);
							return;
						}

					// Cases 59 and 60 pass position 0 through, and leave CurrentReduction
					// unchanged when the rule is empty.
					case 59:
						if (parser.ReduceCount <= 0)
							return;

						parser.CurrentReduction = parser.PeekToken(0);
						return;

					case 60:
						if (parser.ReduceCount <= 0)
							return;

						parser.CurrentReduction = parser.PeekToken(0);
						return;
				}
			}

			// Reached only when the trimmed rule name is not a key in m_dictionaryMethod. The
			// exception message ends with that name.
			throw new CodeFluentInternalException(Handler.GetValue<string>(515, Assembly.GetExecutingAssembly()) + ruleName);
		}

		#endregion
	}
}
