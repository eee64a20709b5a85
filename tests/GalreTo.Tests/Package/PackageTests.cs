// Under Mono the package can't be sited (ThreadHelper reads WPF's Application.Current) and a project node can't be
// built (CustomThreadPool calls kernel32's CreateIoCompletionPort): siting and opening a model project are followed
// through the code in the README. Here run the package's own command target (its About command), the About and Options
// pages and the licence report of the project's property page and the package (the refusal as the package shows it).
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GalreTo.Modeler.Package;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.PropertyPages;
using Xunit;
using IVsInstalledProduct = Microsoft.VisualStudio.Shell.Interop.IVsInstalledProduct;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using IPropertyPage = Microsoft.VisualStudio.OLE.Interop.IPropertyPage;

namespace GalreTo.Tests.Package
{
    public class PackageTests
    {
        [Fact]
        public void AboutCommandOpensAboutAndOptionsPageEndsInLicenceRefusal()
        {
            About shown = null;
            using (var timer = new Timer { Interval = 100 })
            {
                // closes the modal About box the command opens
                timer.Tick += (s, e) => { shown = Application.OpenForms.OfType<About>().FirstOrDefault(); if (shown != null) shown.Close(); };
                timer.Start();
                Guid commandSet = Constants.GuidPackageCmdSet;
                ((IOleCommandTarget)new GalreToPackage()).Exec(ref commandSet, 8257, 0, IntPtr.Zero, IntPtr.Zero);
            }
            Assert.Equal(shown.BackgroundImage.Size, shown.ClientSize);
            Assert.NotNull(shown.Icon);

            // The Options page's window is an OptionsControl; its AdvancedPropertyGrid reads licence-held strings.
            Assert.Throws<LicenseException>(() => new OptionsControl());
        }

        [Fact]
        public void WithoutLicenceProjectPageAndProductDetailsReportNotActivated()
        {
            Assert.IsType<NotActivatedPropertyPageControl>(((BasePropertyPage)new GeneralPropertyPage()).Control);

            string details;
            ((IVsInstalledProduct)new GalreToPackage()).ProductDetails(out details);
            Assert.EndsWith("Product is not activated", details);
        }

        // The host deactivates a page when the user leaves its tab and activates the same page on return.
        [Fact]
        public void ProjectPageShowsAgainAfterItsTabIsLeftAndShowsAnUnsetValueAsEmpty()
        {
            var page = new GeneralPropertyPage();
            IPropertyPage site = page;
            site.Activate(IntPtr.Zero, null, 0);
            site.Deactivate();
            site.Activate(IntPtr.Zero, null, 0);
            Assert.True(page.IsActive);
            Assert.False(((BasePropertyPage)page).Control.IsDisposed);
            site.SetPageSite(null);
            Assert.True(((BasePropertyPage)page).Control.IsDisposed);

            Assert.Equal(string.Empty, new DisplayTypeConverter().ConvertTo(null, null, null, typeof(string)));
        }
    }
}
