using System;
using System.IO;
using System.Linq;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using Xunit;

namespace GalreTo.Tests.ModelCommon
{
    using Package = GalreTo.Model.Common.Packaging.Package;

    public class PackageTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mc-pkg-" + Guid.NewGuid().ToString("N"));

        public PackageTests()
        {
            Directory.CreateDirectory(_dir);
            const string ns = "xmlns:cf=\"http://www.sytara.com/codefluent/2005/1\"";
            File.WriteAllText(Path.Combine(_dir, "Sample.cfp"), "<cf:project " + ns + " defaultNamespace=\"Sample\"><cf:import path=\"{0}.Shared.cfp\" /></cf:project>");
            File.WriteAllText(Path.Combine(_dir, "Sample.Shared.cfp"), "<cf:project " + ns + "><cf:entity name=\"Customer\" /></cf:project>");
            File.WriteAllText(Path.Combine(_dir, "Sample.cfxproj"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup><RootModelPart Include=\"Sample.cfp\" /></ItemGroup></Project>");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ProjectFileAndSavedZipListAndReadTheirParts()
        {
            Package project = new Package();
            project.Open(Path.Combine(_dir, "Sample.cfxproj"));

            Assert.Equal("Sample.cfp", project.RootModelPart.RelativePath);
            Assert.Equal(new[] { "Sample.cfp", "Sample.Shared.cfp" }, project.ModelParts.Select(p => p.RelativePath).OrderBy(p => p));
            Assert.Same(project.Parts["Sample.Shared.cfp"], project.RootModelPart.ChildParts.Single());

            string zipPath = Path.Combine(_dir, "Sample.cfx");
            project.Save(zipPath);
            File.Delete(Path.Combine(_dir, "Sample.cfp"));
            File.Delete(Path.Combine(_dir, "Sample.Shared.cfp"));

            Package zip = new Package();
            zip.Open(zipPath);

            Assert.True(zip.IsArchive);
            Assert.Equal("Sample.cfp", zip.RootModelPart.RelativePath);
            Assert.Equal(2, zip.ModelParts.Count);
            Assert.NotNull(zip.Parts["Sample.Shared.cfp"].ModelDocument.SelectSingleNode("//*[@name='Customer']"));
            Assert.Contains(zip.Parts.Cast<Part>(), p => p.IsManifest);
        }

        [Fact]
        public void MissingOrCorruptPackageRaisesIOError()
        {
            string corrupt = Path.Combine(_dir, "Corrupt.cfx");
            File.WriteAllText(corrupt, "not a zip");

            Assert.Throws<CodeFluentIOException>(() => new Package().Open(Path.Combine(_dir, "Missing.cfx")));
            Assert.Throws<CodeFluentIOException>(() => new Package().Open(corrupt));
        }
    }
}
