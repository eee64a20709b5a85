using System;
using System.CodeDom;
using System.IO;
using GalreTo.Model.Code;
using GalreTo.Producers.CodeDom;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // Job 3: producer helpers that work without a project.
    public class CodeDomHelperTests
    {
        [Fact]
        public void CloneCanLeaveOutTheExplicitInterface()
        {
            CodeMemberMethod method = new CodeMemberMethod { Name = "Dispose", PrivateImplementationType = new CodeTypeReference(typeof(IDisposable)) };
            CodeMemberMethod kept = (CodeMemberMethod)CodeDomUtilities.Clone(LanguageCode.CSharp, method, CodeDomUtilities.CodeCloneMode.Clone);
            CodeMemberMethod dropped = (CodeMemberMethod)CodeDomUtilities.Clone(LanguageCode.CSharp, method, CodeDomUtilities.CodeCloneMode.DontClonePrivateImplementationType);
            Assert.Equal(typeof(IDisposable).FullName, kept.PrivateImplementationType.BaseType);
            Assert.Null(dropped.PrivateImplementationType);
        }

        [Fact]
        public void UsingDisposesInFinallyWhenNotNull()
        {
            CodeTryCatchFinallyStatement statement = CodeDomUtilities.CreateUsing("reader");
            CodeConditionStatement test = Assert.IsType<CodeConditionStatement>(Assert.Single(statement.FinallyStatements));
            Assert.Equal(CodeBinaryOperatorType.IdentityInequality, ((CodeBinaryOperatorExpression)test.Condition).Operator);
        }

        [Fact]
        public void GeneratedFileDetectsHandEdits()
        {
            string path = Path.Combine(Path.GetTempPath(), "gt-gen-" + Guid.NewGuid().ToString("N") + ".cs");
            using (GeneratedFile file = new GeneratedFile(null, path))
            {
                file.Open(null, null);
                file.Writer.Write("class A {}");
            }
            Assert.False(new GeneratedFile(null, path).HasBeenChanged);
            File.AppendAllText(path, "// edited");
            Assert.True(new GeneratedFile(null, path).HasBeenChanged);
        }

        [Fact]
        public void VisualBasicKeywordsIgnoreCase()
        {
            Assert.True(CodeDomUtilities.IsKeyword(LanguageCode.VisualBasic, "Class"));
            Assert.True(CodeDomUtilities.IsKeyword(LanguageCode.VisualBasic, "class"));
            Assert.True(CodeDomUtilities.IsKeyword(LanguageCode.CSharp, "class"));
            Assert.False(CodeDomUtilities.IsKeyword(LanguageCode.CSharp, "Class"));
        }

        [Fact]
        public void FlagsEnumValueBecomesBitwiseOr()
        {
            CodeBinaryOperatorExpression or = Assert.IsType<CodeBinaryOperatorExpression>(CodeDomUtilities.GetEnumValueExpression("Acme.Rights", "Read, Write"));
            Assert.Equal(CodeBinaryOperatorType.BitwiseOr, or.Operator);
            Assert.Equal("Read", ((CodeFieldReferenceExpression)or.Left).FieldName);
            Assert.Equal("Write", ((CodeFieldReferenceExpression)or.Right).FieldName);
        }

        [Fact]
        public void DefaultTemplateResourceNameDropsProducer()
        {
            Assert.Equal("GalreTo.Producers.CodeDom.UI.Web.HttpHandler.tplcs", SimpleTemplateProducer.GetStreamName(typeof(GalreTo.Producers.CodeDom.UI.Web.HttpHandlerProducer), ".cs"));
        }
    }
}
