using System.CodeDom;
using GalreTo.Producers.CodeDom;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // A producer helper that works without a project.
    public class CodeDomHelperTests
    {
        [Fact]
        public void FlagsEnumValueBecomesBitwiseOr()
        {
            CodeBinaryOperatorExpression or = Assert.IsType<CodeBinaryOperatorExpression>(CodeDomUtilities.GetEnumValueExpression("Acme.Rights", "Read, Write"));
            Assert.Equal(CodeBinaryOperatorType.BitwiseOr, or.Operator);
            Assert.Equal("Read", ((CodeFieldReferenceExpression)or.Left).FieldName);
            Assert.Equal("Write", ((CodeFieldReferenceExpression)or.Right).FieldName);
        }
    }
}
