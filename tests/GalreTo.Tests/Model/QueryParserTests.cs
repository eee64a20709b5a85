/*
 * Checks the tree the query parser builds for load, search, raw, delete and count statements, and
 * checks that malformed text throws the parser exception. Every Parse call passes null first; only
 * the count query passes true as the third argument.
 */
using GalreTo.Model.Code;
using GalreTo.Model.Parsing;
using Xunit;

namespace GalreTo.Tests.Model
{
    public class QueryParserTests
    {
        [Fact]
        public void LoadStatementGivesParametersWhereAndOrder()
        {
            // ONE marks a single-result load. "string Name?" gives a typed, nullable parameter;
            // "Age" gives an untyped one, whose TypeIdentifier is null.
            LoadStatement load = (LoadStatement)QueryParser.Parse(null, "LOAD ONE(string Name?, Age) WHERE Name STARTSWITH @Name AND NOT Age IN (1, 2) ORDER BY Name DESC", false);

            Assert.True(load.IsSingle);
            ParameterNode name = (ParameterNode)load.Parameters[0];
            Assert.Equal("Name", name.NameIdentifier.Name);
            Assert.True(name.NameIdentifier.IsNullable);
            Assert.Equal("string", name.TypeIdentifier.Name);
            Assert.Null(((ParameterNode)load.Parameters[1]).TypeIdentifier);

            // AND is the root, so NOT binds tighter than AND: the left side is STARTSWITH and the
            // right side is the NOT.
            Assert.Equal(ExpressionType.And, load.Where.ExpressionType);
            Assert.Equal(ExpressionType.StartsWith, load.Where.Left.ExpressionType);
            // STARTSWITH's right operand is the @Name parameter, whose identifier is stored
            // without the @.
            Assert.Equal("Name", ((QueryParameterExpression)load.Where.Left.Right).Identifier.Name);
            QueryExpression notIn = load.Where.Right;
            Assert.Equal(ExpressionType.Not, notIn.ExpressionType);
            // NOT wraps the IN comparison, whose right side is the tuple (1, 2) with two entries.
            Assert.Equal(2, ((QueryTupleExpression)notIn.Left.Right).Expressions.Count);
            Assert.Equal(GalreTo.Model.Persistence.OrderByDirection.Descending, load.OrderByArguments[0].Direction);
        }

        [Fact]
        public void OtherStatementsAndOperators()
        {
            Assert.IsType<SearchStatement>(QueryParser.Parse(null, "search(*)", false));
            Assert.True(((StatementNode)QueryParser.Parse(null, "RAW(Id) SELECT 1", false)).IsRaw);
            QueryExpression isNull = ((DeleteStatement)QueryParser.Parse(null, "DELETE(Id) WHERE Parent IS NULL", false)).Where;
            // IS NULL is parsed as NOT EXISTS over the column, not as a comparison with null.
            Assert.Equal(ExpressionType.Not, isNull.ExpressionType);
            Assert.Equal(ExpressionType.Exists, isNull.Left.ExpressionType);
            Assert.NotNull(((CountStatement)QueryParser.Parse(null, "COUNT WHERE Price * 2 >= 10.5", true)).Where);
        }

        /// <summary>
        /// Each text breaks one rule: the parameter list is missing, a string is unterminated, the
        /// statement keyword is unknown, or a parenthesis is left open.
        /// </summary>
        [Theory]
        [InlineData("LOAD WHERE Name = 1")]
        [InlineData("LOAD(Name) WHERE Name = 'open")]
        [InlineData("SELECT(Name)")]
        [InlineData("LOAD(Name) WHERE (Name = 1")]
        public void MalformedQueriesRaiseParserErrors(string text)
        {
            Assert.Throws<CodeFluentParserException>(() => QueryParser.Parse(null, text, false));
        }
    }
}
