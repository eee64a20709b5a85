/*
 * Exercises the expression evaluator: conditions that read properties of objects looked up by name
 * in a Hashtable, operator precedence and associativity over literals, hex literals, null operands
 * and parser errors.
 */
using System.Collections;
using GalreTo.Model.Common.Evaluator;
using Xunit;

namespace GalreTo.Tests.ModelCommon
{
    public class EvaluatorTests
    {
        private class Shape { public string Name { get; set; } public int Count { get; set; } }

        [Fact]
        public void ConditionEvaluatesAgainstNamedObjects()
        {
            Hashtable objects = new Hashtable { { "BaseType", new Shape { Name = "Customer", Count = 3 } } };

            // "not" applies to the comparison after it: Name = 'Customer' is true and Count > 5 is
            // false, so the whole condition is true.
            Assert.True(Parser.Parse("BaseType.Name = 'Customer' and not BaseType.Count > 5").Evaluate<bool>(objects, false));
            // Subtraction is left-associative: (10 - 2) - 3 = 5, whereas 10 - (2 - 3) would give
            // 11.
            Assert.Equal(5, Parser.Evaluate("10 - 2 - 3", null));
            // Multiplication binds first: 1 + (2 * 3) = 7, whereas (1 + 2) * 3 would give 9.
            Assert.Equal(7, Parser.Evaluate("1 + 2 * 3", null));
        }

        [Fact]
        public void HexLiteralIsAnInteger()
        {
            Assert.Equal(31, Parser.Evaluate("0x1F", null));
            // 0xFF is 255, and 255 & 15 keeps the low four bits, giving 15.
            Assert.Equal(15, Parser.Evaluate("0xFF & 15", null));
        }

        // A null operand is neither lesser nor greater than a value, and starts with nothing.
        [Fact]
        public void NullOperandMakesOrderingAndLikeFalse()
        {
            // A default Shape leaves Name null, so each comparison below has a null operand.
            Hashtable objects = new Hashtable { { "BaseType", new Shape() } };

            Assert.False(Parser.Parse("BaseType.Name < 'x'").Evaluate<bool>(objects, true));
            Assert.False(Parser.Parse("'x' <= BaseType.Name").Evaluate<bool>(objects, true));
            Assert.False(Parser.Parse("'x' like BaseType.Name").Evaluate<bool>(objects, true));
        }

        [Theory]
        [InlineData("BaseType.Name =")]
        [InlineData("1 $ 2")]
        public void MalformedExpressionRaisesParserError(string expression)
        {
            Assert.Throws<CodeFluentRuntimeParserException>(() => Parser.Parse(expression));
        }

        [Fact]
        public void UnknownObjectRaisesParserError()
        {
            Hashtable objects = new Hashtable { { "BaseType", new Shape() } };
            // Only BaseType is registered, so Other cannot be resolved and evaluation throws the
            // parser exception instead of returning false.
            Assert.Throws<CodeFluentRuntimeParserException>(() => Parser.Evaluate("Other.Name = 'x'", objects));
        }
    }
}
