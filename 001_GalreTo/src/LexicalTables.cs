/*
 * Groups six static string-to-integer lookup tables, shared program-wide, with no instance state
 * or methods.
 */
using System.Collections.Generic;

internal class LexicalTables
{
	internal static Dictionary<string, int> ReservedWords;
	internal static Dictionary<string, int> TypeNames;
	internal static Dictionary<string, int> OperatorSymbols;
	internal static Dictionary<string, int> ModifierNames;
	internal static Dictionary<string, int> LiteralNames;
	internal static Dictionary<string, int> PunctuationSymbols;
}
