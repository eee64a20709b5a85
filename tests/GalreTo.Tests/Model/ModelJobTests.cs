/*
 * Runs the model's entry points (project load, package open, importer creation and the MSBuild
 * Produce task) against a one-entity model in a temporary file, and checks where each one stops.
 * xUnit creates a new instance for each test, so the constructor writes a fresh file and Dispose
 * deletes it afterwards. AssertRefused walks the inner-exception chain, so a refusal that arrives
 * wrapped in other exceptions still passes. The Produce task is checked through the errors its
 * stub build engine collects, not through a thrown exception.
 */
using System;
using System.Collections;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Import;
using GalreTo.Model.Packaging;
using GalreTo.Model.Production;
using GalreTo.Runtime;
using Microsoft.Build.Framework;
using Xunit;

namespace GalreTo.Tests.Model
{
    // Without a licence file every job of the model ends in the licence refusal.
    public class ModelJobTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives each test instance its own file, so tests do not share a
        /// path.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N") + ".cfp");

        public ModelJobTests()
        {
            File.WriteAllText(_file, "<cf:project xmlns:cf='http://www.sytara.com/codefluent/2005/1' defaultNamespace='Shop'><cf:entity name='Customer'><cf:property name='Id' key='true' /></cf:entity></cf:project>");
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        // The licence refusal (the model's GalreToLicenseException or the licence handler's own
        // LicenseException), unwrapped from type initializers and reflection calls.
        private static void AssertRefused(Action job)
        {
            Exception ex = Record.Exception(job);
            // Descends only while the current exception is not a refusal and still has an inner
            // one. Example: a TypeInitializationException wrapping a TargetInvocationException
            // wrapping GalreToLicenseException ends on the last of the three.
            while (ex != null && !IsRefusal(ex) && ex.InnerException != null)
                ex = ex.InnerException;
            // If the job threw nothing, ex is null, IsRefusal(null) is false, and the assertion
            // fails with an empty "got" part.
            Assert.True(IsRefusal(ex), "expected the licence refusal, got " + ex);
        }

        private static bool IsRefusal(Exception ex)
        {
            // Either type counts, because the refusal can come from the model's own exception or
            // from the licensing types in System.ComponentModel.
            return ex is GalreToLicenseException || ex is System.ComponentModel.LicenseException;
        }

        [Fact]
        public void LoadingAProjectEndsInTheLicenceRefusal()
        {
            AssertRefused(() => new Project().Load(_file));
        }

        [Fact]
        public void OpeningAPackageEndsInTheLicenceRefusal()
        {
            AssertRefused(() => new ProjectPackage().Open(_file));
        }

        /// <summary>
        /// A concrete Importer subclass gives GetImporter a loadable assembly-qualified type name
        /// to create; the result of ImportProject plays no part in the test.
        /// </summary>
        public class SampleImporter : Importer
        {
            public override bool ImportProject() { return false; }
        }

        [Fact]
        public void CreatingAnImporterEndsInTheLicenceRefusal()
        {
            AssertRefused(() => Importer.GetImporter(typeof(SampleImporter).AssemblyQualifiedName));
        }

        /// <summary>
        /// A minimal build engine that records only error messages, so the test can count what the
        /// task logged; other events are dropped and nested builds report failure.
        /// </summary>
        private class Engine : IBuildEngine
        {
            public readonly ArrayList Errors = new ArrayList();
            public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
            public void LogWarningEvent(BuildWarningEventArgs e) { }
            public void LogMessageEvent(BuildMessageEventArgs e) { }
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
            public bool ContinueOnError { get { return false; } }
            public int LineNumberOfTaskNode { get { return 0; } }
            public int ColumnNumberOfTaskNode { get { return 0; } }
            public string ProjectFileOfTaskNode { get { return "test.proj"; } }
        }

        [Fact]
        public void ProduceTaskReportsTheRefusalThroughTheBuildLog()
        {
            Engine engine = new Engine();
            Produce task = new Produce { Source = _file, LoadOnly = false, BuildEngine = engine };

            // The task reports the refusal by returning false and logging exactly one error,
            // rather than by throwing.
            Assert.False(task.Execute());
            Assert.Single(engine.Errors);
        }

        [Fact]
        public void ProduceTaskWithoutSourceDoesNothing()
        {
            // With Source unset, Execute succeeds without reaching the licence check.
            Assert.True(new Produce { BuildEngine = new Engine() }.Execute());
        }
    }
}
