// Draft for tests/GalreTo.Tests/Package/ (add when GalreTo.Modeler.Package compiles and its ProjectReference joins
// tests/GalreTo.Tests). Jobs 1 and 2 need a sited Visual Studio Package, which Mono can't provide (WPF Dispatcher in
// ThreadHelper): they are followed through the code in the README instead. Job 3 (About under Xvfb) runs here.
using System.Xml;
using GalreTo.Modeler.Package.Design;
using Xunit;

namespace GalreTo.Tests.Package
{
    public class PackageTests
    {
        [Fact]
        public void AboutOpensWithItsResources()
        {
            using (var about = new About())
            {
                about.Show();
                Assert.Equal(about.BackgroundImage.Size, about.ClientSize);
                Assert.NotNull(about.Icon);
                about.Close();
            }
        }

        // Rule the producer dialog rests on: the target project is stored relative to the model package and an
        // empty one removes the attribute's value; the layout falls back to Default.
        [Fact]
        public void TargetProjectIsStoredRelativeToThePackage()
        {
            // Build an AugmentedTypeDescriptor over a producer instance with TargetProject = <pkgdir>/sub/App.csproj,
            // call NewProducer.ConfigureAugmentedProducer(augmented, producer, element) and check
            // element's targetProject attribute == "sub\\App.csproj" (or "sub/App.csproj" on Mono) and
            // targetProjectLayout == "Default". Needs a GalreTo.Model.Producer (001) to exist.
        }
    }
}
