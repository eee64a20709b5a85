using System;
using GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // Each code, UI and documentation producer is created from its model typeName the way Producer.GetNewInstance does
    // (AssemblyUtilities.GetType, then Activator.CreateInstance): top-level ones are IProducer, the ones that run
    // under the business object model producer ICodeDomSubProducer.
    public class ProducerTypeNameTests
    {
        [Theory]
        [InlineData("GalreTo.Producers.CodeDom.CodeDomProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.TemplateProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.UI.Web.WebServiceProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.Documentation.DocumentationProducer, GalreTo.Producers.Documentation", typeof(IProducer))]
        [InlineData("GalreTo.Producers.SmartClient.SmartClientProducer, GalreTo.Producers.SmartClient", typeof(IProducer))]
        [InlineData("GalreTo.Producers.MsBuild.MsBuildProducer, GalreTo.Producers.MsBuild", typeof(IProducer))]
        [InlineData("GalreTo.Producers.WebSite.WebSiteProducer, GalreTo.Producers.WebSite", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.EntityFrameworkProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.ExecProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.SearchAndReplaceProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.CodeDom.UI.Web.WebControlsProducer, GalreTo.Producers.CodeDom", typeof(IProducer))]
        [InlineData("GalreTo.Producers.MsBuild.SilverlightObjectModelProducer, GalreTo.Producers.MsBuild", typeof(IProducer))]
        [InlineData("GalreTo.Producers.UI.AspNetProducer, GalreTo.Producers.UI", typeof(IProducer))]
        [InlineData("GalreTo.Producers.UI.WindowsStoreProducer, GalreTo.Producers.UI", typeof(IProducer))]
        [InlineData("GalreTo.Producers.Cache.CacheProducer, GalreTo.Producers.Cache", typeof(ICodeDomSubProducer))]
        [InlineData("GalreTo.Producers.ServiceModel.ServiceProducer, GalreTo.Producers.ServiceModel", typeof(ICodeDomSubProducer))]
        [InlineData("GalreTo.Producers.Linq.LinqMappingProducer, GalreTo.Producers.Linq", typeof(ICodeDomSubProducer))]
        public void ProducerIsCreatedFromItsTypeName(string typeName, Type expected)
        {
            Assert.IsAssignableFrom(expected, Activator.CreateInstance(AssemblyUtilities.GetType(typeName, true)));
        }
    }
}
