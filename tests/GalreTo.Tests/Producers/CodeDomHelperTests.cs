/*
 * Exercises the CodeDom producer helpers without loading a model project: an enum value
 * expression, cloning a method and a parameter, writing C# source from a compile unit, the load-by
 * service flag, UI template folder bases and directory patching. Each test builds its input in
 * memory or in a fresh temporary folder, calls one static helper or constructor, and checks the
 * result. The two folder tests delete their folder in a finally block, so a failed assertion
 * leaves no folder behind. No test reads state left by another.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Linq;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.UI;
using GalreTo.Runtime.Utilities;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // A producer helper that works without a project.
    public class CodeDomHelperTests
    {
        [Fact]
        public void FlagsEnumValueBecomesBitwiseOr()
        {
            // The comma-separated flag names give a two-operand OR: "Read, Write" yields a binary
            // expression whose left and right sides are field references named Read and Write, so
            // the space after the comma does not become part of the second name.
            CodeBinaryOperatorExpression or = Assert.IsType<CodeBinaryOperatorExpression>(CodeDomUtilities.GetEnumValueExpression("Acme.Rights", "Read, Write"));
            Assert.Equal(CodeBinaryOperatorType.BitwiseOr, or.Operator);
            Assert.Equal("Read", ((CodeFieldReferenceExpression)or.Left).FieldName);
            Assert.Equal("Write", ((CodeFieldReferenceExpression)or.Right).FieldName);
        }

        [Fact]
        public void MethodCloneKeepsRefParameterAndBothBranchesOfACondition()
        {
            CodeMemberMethod method = new CodeMemberMethod { Name = "Run" };
            method.Statements.Add(new CodeCommentStatement("first"));
            CodeConditionStatement condition = new CodeConditionStatement(new CodePrimitiveExpression(true),
                new CodeStatement[] { new CodeCommentStatement("true") }, new CodeStatement[] { new CodeCommentStatement("false") });
            // Both branch lists of the condition are marked for cloning. The assertion below reads
            // three comment statements straight off the cloned method: "first", then "true", then
            // "false". In Statements mode the flagged condition therefore comes out as its two
            // branches' statements in place of the condition itself.
            UserData.SetCloneableMode(condition, UserData.ClonableMode.CloneTrueStatements | UserData.ClonableMode.CloneFalseStatements);
            method.Statements.Add(condition);

            CodeMemberMethod clone = (CodeMemberMethod)CodeDomUtilities.Clone(LanguageCode.CSharp, method, CodeDomUtilities.CodeCloneMode.Statements);
            Assert.Equal(new[] { "first", "true", "false" }, new[] { 0, 1, 2 }.Select(i => ((CodeCommentStatement)clone.Statements[i]).Comment.Text));

            // A ref parameter is cloned as an expression on its own. The clone must keep Direction
            // Ref rather than the CodeDom default of In.
            CodeParameterDeclarationExpression parameter = new CodeParameterDeclarationExpression(typeof(int), "count") { Direction = FieldDirection.Ref };
            Assert.Equal(FieldDirection.Ref, ((CodeParameterDeclarationExpression)CodeDomUtilities.Clone(LanguageCode.CSharp, (CodeExpression)parameter)).Direction);
        }

        [Fact]
        public void SourceWriterWritesPartialClassOutParameterAndGoto()
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration("Order") { IsPartial = true };
            CodeMemberMethod method = new CodeMemberMethod { Name = "TryRead", Attributes = MemberAttributes.Public | MemberAttributes.Final };
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "value") { Direction = FieldDirection.Out });
            method.Statements.Add(new CodeGotoStatement("done"));
            type.Members.Add(method);

            // The partial type sits in namespace Sales. The written C# text is searched for the
            // partial modifier, for the out parameter with its full type name System.Int32, and
            // for the goto statement.
            string code = CodeDomUtilities.Write(new CodeCompileUnit { Namespaces = { new CodeNamespace("Sales") { Types = { type } } } }, LanguageCode.CSharp);
            Assert.Contains("partial class Order", code);
            Assert.Contains("out System.Int32 value", code);
            Assert.Contains("goto done;", code);
        }

        // A load-by method is flagged as part of the service interface, not its type.
        [Fact]
        public void LoadByMethodIsPartOfTheServiceInterface()
        {
            CodeTypeDeclaration type = new CodeTypeDeclaration("Order");
            CodeMemberMethod method = new CodeMemberMethod { Name = "LoadByCustomer" };
            // SetLoadBy ties the method to the type, and the flag is then read from the method
            // alone.
            UserData.SetLoadBy(type, method);
            Assert.True(UserData.IsPartOfServiceInterface(method));
        }

        // Two UI template folders whose manifests name each other as base are refused as a cycle.
        [Fact]
        public void TemplateFoldersBasedOnEachOtherRaiseCyclicError()
        {
            string root = Path.Combine(Path.GetTempPath(), "ui-tpl-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Each pair is folder, then base: Web names Core as its base and Core names Web,
                // so following the bases from Web leads back to Web.
                foreach (string[] pair in new[] { new[] { "Web", "Core" }, new[] { "Core", "Web" } })
                {
                    Directory.CreateDirectory(Path.Combine(root, pair[0]));
                    File.WriteAllText(Path.Combine(root, pair[0], TemplateDirectory.ManifestFileName), "<template base=\"" + pair[1] + "\" />");
                }

                // Opening Web must throw the UI producer exception rather than follow the bases
                // round the cycle.
                Assert.Throws<CodeFluentUIProducerException>(() => new TemplateDirectory(Path.Combine(root, "Web")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // A file whose name holds braces, found in a patched directory, is patched under its own name.
        [Fact]
        public void PatchedDirectoryPatchesFileWithBracesInItsName()
        {
            string root = Path.Combine(Path.GetTempPath(), "sar-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(root);
                // The assertion reads this same path back, so the patched content must land in a
                // file whose name is exactly a{1}.txt, braces included.
                string file = Path.Combine(root, "a{1}.txt");
                File.WriteAllText(file, "old");

                // Only the flags, the search-and-replace rule and the directory are given; every
                // other argument is null. With this pattern and replacement, the file's text "old"
                // must end as "new".
                SearchAndReplaceProducer.PatchDirectory(null, null, null, null, ProductionFlags.ContinueOnError, new SearchAndReplace("(old)", "1=new"), root, null, null, null);
                Assert.Equal("new", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
