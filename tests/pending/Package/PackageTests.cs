// Jobs 1 and 2 need a sited Visual Studio Package, which Mono can't provide (WPF Dispatcher in ThreadHelper): they are
// followed through the code in the README. Job 3 (About and Options pages under Xvfb) runs here.
using System.ComponentModel;
using GalreTo.Modeler.Package.Design;
using Xunit;

namespace GalreTo.Tests.Package
{
    public class PackageTests
    {
        [Fact]
        public void AboutOpensAndOptionsPageEndsInLicenceRefusal()
        {
            using (var about = new About())
            {
                about.Show();
                Assert.Equal(about.BackgroundImage.Size, about.ClientSize);
                Assert.NotNull(about.Icon);
            }

            // The Options page's window is an OptionsControl; its AdvancedPropertyGrid reads licence-held strings.
            Assert.Throws<LicenseException>(() => new OptionsControl());
        }
    }
}
