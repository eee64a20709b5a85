/*
 * Holds static tables that map keyword, operator, type, function, literal and punctuation text to
 * integer codes; each table is null until something assigns it.
 */
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;

internal class KeywordTables
	{
	// Members
	internal static Dictionary<string, int> KeywordCodes;
	internal static Dictionary<string, int> OperatorCodes;
	internal static Dictionary<string, int> TypeCodes;
	internal static Dictionary<string, int> FunctionCodes;
	internal static Dictionary<string, int> LiteralCodes;
	internal static Dictionary<string, int> PunctuationCodes;
	}
