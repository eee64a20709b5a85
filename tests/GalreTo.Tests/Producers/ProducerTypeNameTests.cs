/*
 * Each producer type name in the theory must resolve and create an instance of the interface
 * listed with it. The second test gathers type names without listing them. It scans the IL of
 * every method declared on the starter wizard class for string literals that name producers. It
 * then adds the blob type names that the two binary services aliases resolve to, and loads every
 * collected name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GalreTo.Model;
using GalreTo.Modeler.Package.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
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
        /// <summary>
        /// Each case pairs an assembly-qualified type name with the interface its instance must
        /// implement; IsAssignableFrom accepts the class itself or anything derived from it.
        /// </summary>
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
            // Passing true makes a missing assembly or type throw and fail the case before
            // CreateInstance runs; CreateInstance then needs a public parameterless constructor.
            Assert.IsAssignableFrom(expected, Activator.CreateInstance(AssemblyUtilities.GetType(typeName, true)));
        }

        // The producer typeNames that the Visual Studio starter wizard writes into the models it makes (the strings its
        // code holds) and the blob types that the binary services' "azure" and "azure2" aliases name all load from bin/.
        [Fact]
        public void WizardProducersAndAzureAliasesLoad()
        {
            // Collects every matching literal, so a string that occurs in several methods is
            // counted once for each occurrence.
            List<string> typeNames = new List<string>();
            // DeclaredOnly with both instance and static, public and non-public flags covers every
            // method the class itself defines, including private helpers, but nothing inherited.
            foreach (MethodInfo method in typeof(StarterWizardSolutionCreator).GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Abstract or extern methods have no body, so the empty array makes the scan loop
                // run zero times for them.
                MethodBody body = method.GetMethodBody();
                byte[] il = body == null ? new byte[0] : body.GetILAsByteArray();
                // The condition i + 4 < il.Length keeps the four token bytes after the opcode
                // inside the array.
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    // ldstr (0x72) of a user string (token 0x70nnnnnn)
                    if (il[i] == 0x72 && il[i + 4] == 0x70)
                    {
                        // The token is read little-endian from the four bytes after the opcode,
                        // and the method's own module turns it into the literal text.
                        string text = method.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
                        // Only literals holding "Producer, " are kept, which matches
                        // assembly-qualified names such as "X.YProducer, Assembly".
                        if (text.Contains("Producer, "))
                        {
                            typeNames.Add(text);
                        }
                    }
                }
            }
            // The wizard's code holds exactly eleven such literals; a change in that count fails
            // here before any loading is tried.
            Assert.Equal(11, typeNames.Count);

            foreach (string alias in new[] { "azure", "azure2" })
            {
                // Each alias uses its own named context, so setting the attribute on one
                // configuration leaves the other alone.
                BinaryServicesConfiguration services = GalreToContext.Get("alias-" + alias).Configuration.BinaryServices;
                services.Element.SetAttribute("binaryServicesTypeName", alias);
                // With the attribute set to the alias, TypeName gives back the type name that the
                // alias stands for, and that name is loaded below.
                typeNames.Add(services.TypeName);
            }

            foreach (string typeName in typeNames)
            {
                // Type.GetType with true throws if the name does not load from the test output, so
                // NotNull is only reached on success.
                Assert.NotNull(Type.GetType(typeName, true));
            }
        }
    }
}
