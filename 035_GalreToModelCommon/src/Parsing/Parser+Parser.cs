/*
 * Declares parser support types: a callback that receives a source line's start and length, the LR
 * table actions, and the message kinds a parse step reports.
 */
namespace GalreTo.Model.Common.Parsing
{
	internal delegate void SourceLineReadCallback(Parser parser, int lineStart, int lineLength);

	internal enum LRAction
	{
		None, 

		Shift, 

		Reduce, 

		Goto, 

		Accept, 

		Error 
	}

	internal enum ParseMessage
	{
		Empty = 0x00000000, 

		TokenRead = 0x00000001, 

		Reduction = 0x00000002, 

		Accept = 0x00000003, 

		NotLoadedError = 0x00000004, 

		LexicalError = 0x00000005, 

		SyntaxError = 0x00000006, 

		CommentError = 0x00000007, 

		InternalError = 0x00000008, 

		CommentBlockRead = 0x00000009, 

		CommentLineRead = 0x0000000A
	}
}
