/*
 * Bundles a CodeDOM variable declaration statement with a statement collection and an integer
 * index, all kept in public fields that the constructor sets.
 */
using System.CodeDom;

namespace GalreTo.Producers.Cache
{
    internal class CodeVariableDeclarationStatementDef
    {
        public CodeVariableDeclarationStatementDef(CodeVariableDeclarationStatement declaration, CodeStatementCollection statements, int index)
        {
            Declaration = declaration;
            Statements = statements;
            Index = index;
        }

        public CodeVariableDeclarationStatement Declaration;
        public CodeStatementCollection Statements;
        public int Index;
    }
}
