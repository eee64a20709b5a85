using System;
using System.Collections;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.CodeDom;
using Xunit;

namespace GalreTo.Tests.ModelCommon
{
    public class TemplateTests
    {
        [Fact]
        public void TextWithDirectivesAndBlocksRunsToItsOutput()
        {
            Template template = new Template();
            template.StartToken = "<%";
            template.EndToken = "%>";
            string nl = Environment.NewLine;
            template.LoadText("<%@ Template Language=\"CSharp\" %>" + nl + "<%@ Parameter Name=\"name\" TypeName=\"System.String\" %>" + nl + "Hello <%= name %>:<% for (int i = 1; i <= 3; i++) { %> <%= i * i %><% } %>", TemplateOptions.None);
            template.Build();

            Assert.Equal("Hello World: 1 4 9", template.Run(new Hashtable { { "name", "World" } }));
        }

        [Fact]
        public void CodeThatDoesNotCompileRaisesTemplateError()
        {
            Template template = new Template();
            template.LoadText("[%= undefinedName %]", TemplateOptions.None);

            Assert.Throws<CodeFluentTemplateException>(() => template.Build());
        }

        // A template that turns off warnings-as-errors builds and runs although its code raises a warning.
        [Fact]
        public void WarningDoesNotFailBuildWhenTemplateAllowsIt()
        {
            Template template = new Template();
            template.StartToken = "<%";
            template.EndToken = "%>";
            template.LoadText("<%@ Template Language=\"CSharp\" treatWarningsAsErrors=\"false\" %><% int unused = 1; %>ok", TemplateOptions.RefreshCache);
            template.Build();

            Assert.Equal("ok", template.Run(new Hashtable()));
        }

        // In loop mode a template with the producer parameter (as the template producers make it) writes each item's file
        // through the CodeDom producer's GeneratedFile: the code it generates for the loop compiles.
        [Fact]
        public void LoopTemplateWithProducerParameterBuilds()
        {
            Template template = SimpleTemplateProducer.CreateTemplate(typeof(SimpleTemplateProducer), null);
            template.AddParameterDirective("Producer", typeof(CodeDomBaseProducer).AssemblyQualifiedName);
            template.LoadText("[%@ template enumerable=\"new string[] { &quot;a&quot; }\" enumerableTargetPathFunc=\"Item + &quot;.txt&quot;\" %]x [%= Item %]", TemplateOptions.RefreshCache);

            Assert.Null(Record.Exception(() => template.Build()));
        }
    }
}
