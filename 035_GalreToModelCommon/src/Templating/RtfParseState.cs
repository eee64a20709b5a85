/*
 * Lists the states of RTF template parsing, including code token boundaries.
 */
namespace GalreTo.Model.Common.Templating
{
    internal enum RtfParseState
    {
        ControlWord,
        Text,
        EscapedText,
        Group,
        
        StartToken,
        EndToken,
        Code
    }
    
}
