// Under Mono the package can't be sited (ThreadHelper reads WPF's Application.Current) and a project node can't be
// built (CustomThreadPool calls kernel32's CreateIoCompletionPort): siting and opening a model project are followed
// through the code in the README. Here run the package's own command target (its About command), the About and Options
// pages and the licence report of the project's property page and the package (the refusal as the package shows it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using GalreTo.Modeler.Package;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.PropertyPages;
using Xunit;
using IVsInstalledProduct = Microsoft.VisualStudio.Shell.Interop.IVsInstalledProduct;
using IOleCommandTarget = Microsoft.VisualStudio.OLE.Interop.IOleCommandTarget;
using IPropertyPage = Microsoft.VisualStudio.OLE.Interop.IPropertyPage;
using IVsHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;
using __VSHPROPID = Microsoft.VisualStudio.Shell.Interop.__VSHPROPID;
using __VSHPROPID3 = Microsoft.VisualStudio.Shell.Interop.__VSHPROPID3;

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

        // The host's hierarchy of a model project: the root (its file at /p/Sales.cfxproj) has one child, a file item.
        private class ModelProjectHierarchy : RealProxy, IRemotingTypeInfo
        {
            private static readonly Dictionary<string, object> Properties = new Dictionary<string, object>
            {
                { "4294967294 " + (int)__VSHPROPID.VSHPROPID_TypeGuid, new Guid("00000005-0004-0000-0000-000000c0def1") },
                { "4294967294 " + (int)__VSHPROPID.VSHPROPID_FirstChild, 1u },
                { "1 " + (int)__VSHPROPID.VSHPROPID_NextSibling, 0xFFFFFFFF },
                { "1 " + (int)__VSHPROPID3.VSHPROPID_TargetFrameworkVersion, 0x00040005 },
            };

            public ModelProjectHierarchy() : base(typeof(IVsHierarchy)) { }
            public string TypeName { get; set; }
            public bool CanCastTo(Type type, object o) { return type.IsInterface; }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                int hr = -2147467259; // E_FAIL: no such item or property
                object value;
                if (call.MethodName == "GetMkDocument" && (uint)args[0] == 0xFFFFFFFE)
                {
                    args[1] = "/p/Sales.cfxproj";
                    hr = 0;
                }
                else if (call.MethodName.StartsWith("Get") && call.MethodName.EndsWith("Property") && Properties.TryGetValue(args[0] + " " + args[1], out value))
                {
                    args[2] = value;
                    hr = 0;
                }
                return new ReturnMessage(hr, args, args.Length, call.LogicalCallContext, call);
            }
        }

        // The folder picker lists a model project by its first folder child; a file child reads the project's framework.
        [Fact]
        public void FolderTreeSkipsAModelProjectWithoutFolderAndAFileReadsItsProjectsFramework()
        {
            Type nodeType = typeof(GalreToPackage).Assembly.GetType("GalreTo.Modeler.Package.Utilities.VsHierarchyNode");
            object root = Activator.CreateInstance(nodeType, new ModelProjectHierarchy().GetTransparentProxy());
            using (var tree = new TreeView())
                Assert.Null(nodeType.GetMethod("AddPhysicalFoldersToTreeView", new[] { typeof(TreeView) }).Invoke(root, new object[] { tree }));

            object file = ((IList)nodeType.GetProperty("ChildNodes").GetValue(root))[0];
            Assert.Equal(4, nodeType.GetProperty("TargetFrameworkVersionMajor").GetValue(file));
            Assert.Equal(5, nodeType.GetProperty("TargetFrameworkVersionMinor").GetValue(file));
        }
    }
}
