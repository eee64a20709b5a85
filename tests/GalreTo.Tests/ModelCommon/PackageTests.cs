/*
 * Tests the package reader and writer against real files in a temporary folder for each test. The
 * first test opens a build project that names a root model part importing a second part through a
 * {0} placeholder. It then saves the package as a zip and reopens it after the loose files are
 * deleted. Other tests check that nested relative paths survive repeated saves over the same
 * archive, that copying respects newer targets, and that missing or corrupt archives raise the
 * package's IO exception.
 */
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
        /// <summary>
        /// One folder per test instance; Dispose deletes it recursively with everything the test
        /// wrote.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mc-pkg-" + Guid.NewGuid().ToString("N"));

        public PackageTests()
        {
            Directory.CreateDirectory(_dir);
            const string ns = "xmlns:cf=\"http://www.sytara.com/codefluent/2005/1\"";
            // The {0} in the import path resolves here to "Sample", so Sample.cfp imports
            // Sample.Shared.cfp; the assertions below rely on that.
            File.WriteAllText(Path.Combine(_dir, "Sample.cfp"), "<cf:project " + ns + " defaultNamespace=\"Sample\"><cf:import path=\"{0}.Shared.cfp\" /></cf:project>");
            File.WriteAllText(Path.Combine(_dir, "Sample.Shared.cfp"), "<cf:project " + ns + "><cf:entity name=\"Customer\" /></cf:project>");
            // The build project names only the root part through its RootModelPart item; the
            // shared part is reached only through the import.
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
            // Assert.Same shows that the root's only child and the Parts entry are the same
            // object.
            Assert.Same(project.Parts["Sample.Shared.cfp"], project.RootModelPart.ChildParts.Single());

            string zipPath = Path.Combine(_dir, "Sample.cfx");
            project.Save(zipPath);
            // Deleting the loose parts shows that the reopened archive reads its content from the
            // zip alone.
            File.Delete(Path.Combine(_dir, "Sample.cfp"));
            File.Delete(Path.Combine(_dir, "Sample.Shared.cfp"));

            Package zip = new Package();
            zip.Open(zipPath);

            Assert.True(zip.IsArchive);
            Assert.Equal("Sample.cfp", zip.RootModelPart.RelativePath);
            Assert.Equal(2, zip.ModelParts.Count);
            Assert.NotNull(zip.Parts["Sample.Shared.cfp"].ModelDocument.SelectSingleNode("//*[@name='Customer']"));
            // The saved archive also holds a manifest part, which is not counted among the two
            // model parts.
            Assert.Contains(zip.Parts.Cast<Part>(), p => p.IsManifest);
        }

        [Fact]
        public void PartsInSubFoldersKeepTheirPackagePathsThroughSaveAndReopen()
        {
            // A part in a sub-folder imports a neighbour: the import is named relative to the package, and so is the new part.
            const string ns = "xmlns:cf=\"http://www.sytara.com/codefluent/2005/1\"";
            Directory.CreateDirectory(Path.Combine(_dir, "Parts", "Billing"));
            File.WriteAllText(Path.Combine(_dir, "Root.cfp"), "<cf:project " + ns + "><cf:import path=\"Parts/Billing/Invoice.cfp\" /></cf:project>");
            // If the path were read from Invoice.cfp's own folder, it would point to
            // Parts/Billing/Parts/Billing/Lines.cfp, which does not exist.
            File.WriteAllText(Path.Combine(_dir, "Parts", "Billing", "Invoice.cfp"), "<cf:project " + ns + "><cf:import path=\"Parts/Billing/Lines.cfp\" /></cf:project>");
            File.WriteAllText(Path.Combine(_dir, "Parts", "Billing", "Lines.cfp"), "<cf:project " + ns + "><cf:entity name=\"Line\" /></cf:project>");
            // Relative paths come back with backslashes, and ordinal sorting puts "Parts..."
            // before "Root.cfp".
            string[] expected = { "Parts\\Billing\\Invoice.cfp", "Parts\\Billing\\Lines.cfp", "Root.cfp" };
            string zipPath = Path.Combine(_dir, "Billing.cfx");

            Package package = new Package();
            package.Open(Path.Combine(_dir, "Root.cfp"));
            Assert.Equal(expected, package.Parts.Cast<Part>().Select(p => p.RelativePath).OrderBy(p => p, StringComparer.Ordinal));
            package.Save(zipPath);

            // the archive, opened and saved over itself twice, reopens with the same parts
            for (int i = 0; i < 3; i++)
            {
                Package zip = new Package();
                zip.Open(zipPath);
                // The archive adds manifest and content-types parts; they are filtered out so that
                // only the three model parts are compared.
                Assert.Equal(expected, zip.Parts.Cast<Part>().Where(p => !p.IsManifest && !p.IsContentTypes).Select(p => p.RelativePath).OrderBy(p => p, StringComparer.Ordinal));
                Assert.NotNull(zip.Parts["Parts\\Billing\\Lines.cfp"].ModelDocument.SelectSingleNode("//*[@name='Line']"));
                // Each pass saves over the file it opened, and the next pass reopens that result.
                zip.Save(zipPath);
            }
        }

        [Fact]
        public void CopyOnlyIfNewerKeepsNewerTargetsAndOverwriteReplacesThem()
        {
            string src = Path.Combine(_dir, "src"), kept = Path.Combine(_dir, "kept");
            Directory.CreateDirectory(Path.Combine(src, "Sub"));
            File.Copy(Path.Combine(_dir, "Sample.Shared.cfp"), Path.Combine(src, "Sub", "Part.cfp"));
            File.WriteAllText(Path.Combine(src, "Root.cfp"), "<cf:project xmlns:cf=\"http://www.sytara.com/codefluent/2005/1\"><cf:import path=\"Sub/Part.cfp\" /></cf:project>");
            Package package = new Package();
            package.Open(Path.Combine(src, "Root.cfp"));

            package.CopyTo(kept, PackageCopyOptions.KeepRoot | PackageCopyOptions.KeepRelativePath);
            // KeepRoot together with KeepRelativePath recreates the Sub folder under the target.
            Assert.True(File.Exists(Path.Combine(kept, "Sub", "Part.cfp")));

            // CopyOnlyIfNewer keeps a target newer than its source and replaces an older one; Overwrite replaces both.
            string root = Path.Combine(kept, "Root.cfp"), part = Path.Combine(kept, "Sub", "Part.cfp");
            File.WriteAllText(root, "newer");
            File.SetLastWriteTimeUtc(root, DateTime.UtcNow.AddDays(1));
            File.WriteAllText(part, "older");
            File.SetLastWriteTimeUtc(part, DateTime.UtcNow.AddDays(-1));
            package.CopyTo(kept, PackageCopyOptions.KeepRoot | PackageCopyOptions.KeepRelativePath | PackageCopyOptions.CopyOnlyIfNewer);
            Assert.Equal("newer", File.ReadAllText(root));
            // The older part target was replaced, so it again holds the source text with the
            // Customer entity.
            Assert.Contains("Customer", File.ReadAllText(part));
            package.CopyTo(kept, PackageCopyOptions.KeepRoot | PackageCopyOptions.KeepRelativePath | PackageCopyOptions.CopyOnlyIfNewer | PackageCopyOptions.Overwrite);
            // With Overwrite, the newer root target is replaced as well and holds the source's
            // import path again.
            Assert.Contains("Sub/Part.cfp", File.ReadAllText(root));
        }

        [Fact]
        public void MissingOrCorruptPackageRaisesIOError()
        {
            string corrupt = Path.Combine(_dir, "Corrupt.cfx");
            File.WriteAllText(corrupt, "not a zip");

            // Both a missing file and a file that is not a zip surface as exactly
            // CodeFluentIOException.
            Assert.Throws<CodeFluentIOException>(() => new Package().Open(Path.Combine(_dir, "Missing.cfx")));
            Assert.Throws<CodeFluentIOException>(() => new Package().Open(corrupt));
        }
    }
}
