using System;
using GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // Job 1: each producer of issue 11 is created from its model typeName the way Producer.GetNewInstance does
    // (AssemblyUtilities.GetType over bin/, then Activator.CreateInstance); top-level ones are IProducer,
    // the ones that run under the business object model producer are ICodeDomSubProducer.
    public class ProducerTypeNameTests
    {
        [Theory]
        [InlineData("GalreTo.Producers.CodeDom.CodeDomProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.EntityFrameworkProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.ExecProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.SearchAndReplaceProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.TemplateProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.UI.Web.WebServiceProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.CodeDom.UI.Web.WebControlsProducer, GalreTo.Producers.CodeDom")]
        [InlineData("GalreTo.Producers.Documentation.DocumentationProducer, GalreTo.Producers.Documentation")]
        [InlineData("GalreTo.Producers.SmartClient.SmartClientProducer, GalreTo.Producers.SmartClient")]
        [InlineData("GalreTo.Producers.MsBuild.MsBuildProducer, GalreTo.Producers.MsBuild")]
        [InlineData("GalreTo.Producers.MsBuild.SilverlightObjectModelProducer, GalreTo.Producers.MsBuild")]
        [InlineData("GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI")]
        [InlineData("GalreTo.Producers.UI.WindowsStoreProducer, GalreTo.Producers.UI")]
        [InlineData("GalreTo.Producers.WebSite.WebSiteProducer, GalreTo.Producers.WebSite")]
        public void ProducerIsCreatedFromItsTypeName(string typeName)
        {
            Assert.IsAssignableFrom<IProducer>(Activator.CreateInstance(AssemblyUtilities.GetType(typeName, true)));
        }

        [Theory]
        [InlineData("GalreTo.Producers.Cache.CacheProducer, GalreTo.Producers.Cache")]
        [InlineData("GalreTo.Producers.ServiceModel.ServiceProducer, GalreTo.Producers.ServiceModel")]
        [InlineData("GalreTo.Producers.Linq.LinqMappingProducer, GalreTo.Producers.Linq")]
        [InlineData("GalreTo.Producers.CodeDom.TraceProducer, GalreTo.Producers.CodeDom")]
        public void SubProducerIsCreatedFromItsTypeName(string typeName)
        {
            Assert.IsAssignableFrom<ICodeDomSubProducer>(Activator.CreateInstance(AssemblyUtilities.GetType(typeName, true)));
        }
    }
}
