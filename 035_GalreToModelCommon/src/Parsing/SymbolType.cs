/*
 * Classifies grammar symbols as nonterminals, terminals, whitespace, end, comments or errors.
 */
namespace GalreTo.Model.Common.Parsing
{
	internal enum SymbolType
	{
		NonTerminal, 

		Terminal, 

		WhiteSpace, 

		End, 

		CommentStart, 

		CommentEnd, 

		CommentLine, 

		Error 
	}
}
