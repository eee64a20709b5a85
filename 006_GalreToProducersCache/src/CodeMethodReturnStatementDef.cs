/*
 * Bundles a CodeDOM return statement with a statement collection and an integer index, all kept in
 * public fields that the constructor sets.
 */
using System.CodeDom;

namespace GalreTo.Producers.Cache
{
    internal class CodeMethodReturnStatementDef
    {
        public CodeMethodReturnStatementDef(CodeMethodReturnStatement @return, CodeStatementCollection statements, int index)
        {
            Return = @return;
            Statements = statements;
            Index = index;
        }

        public CodeMethodReturnStatement Return;
        public CodeStatementCollection Statements;
        public int Index;
    }
}
