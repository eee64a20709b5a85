using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using GalreTo.Model;
using GalreTo.Model.Production;
using GalreTo.Runtime;
using Microsoft.Build.Framework;
using Xunit;

namespace GalreTo.Tests.Producers
{
    // Producing a model that declares the CodeDom producer through the MSBuild task (LoadOnly=false) ends in the
    // licence refusal (no licence file here).
    public class ProduceTaskTests
    {
        [Fact]
        public void ProducingThroughTheTaskEndsInTheLicenceRefusal()
        {
            Engine engine = new Engine();
            Produce task = new Produce { BuildEngine = engine, LoadOnly = false, Source = Path.Combine("Producers", "Models", "Bom.cfxml") };

            Assert.False(task.Execute());
            Assert.Contains("GalreTo.Model.Project", Assert.Single(engine.Errors));
            // The task logs the top message only; its cause is the licence refusal in the model's type initializer.
            TypeInitializationException e = Assert.Throws<TypeInitializationException>(() => RuntimeHelpers.RunClassConstructor(typeof(Project).TypeHandle));
            Assert.IsType<GalreToLicenseException>(e.InnerException);
        }

        private sealed class Engine : IBuildEngine
        {
            public readonly List<string> Errors = new List<string>();
            public bool ContinueOnError { get { return false; } }
            public int LineNumberOfTaskNode { get { return 0; } }
            public int ColumnNumberOfTaskNode { get { return 0; } }
            public string ProjectFileOfTaskNode { get { return string.Empty; } }
            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e.Message); }
            public void LogMessageEvent(BuildMessageEventArgs e) { }
            public void LogWarningEvent(BuildWarningEventArgs e) { }
        }
    }
}
