using System;
using System.Globalization;
using System.IO;
using System.Web;
using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.SharePoint.WebControls;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>A project as generated code describes it: one entity (the web tests' Customer), no renderers.</summary>
    public class CustomerProject : GalreToProjectDescriptor
    {
        public CustomerProject() : base(
            new[] { new GalreToEntityDescriptor(typeof(Customer), typeof(CustomerCollection), "customer", EntityOptions.None, new[] { "Id" }, null, null, null, null) },
            new GalreToEnumerationDescriptor[0], new GalreToRendererDescriptor[0], new[] { CultureInfo.GetCultureInfo("en-US") })
        {
        }

        public override string MethodsPagePrefix { get { return "M"; } }
        public override string BlobHandlerPath { get { return "blobhandler.ashx"; } }
        public override string DefaultNamespace { get { return "Sales"; } }
        public override string WebPartsNamespace { get { return "Sales.Web.WebParts"; } }
        public override string DefaultStoreName { get { return "Sales"; } }

        public override string GetResourceString(CultureInfo culture, string name, string defaultValue, object[] args)
        {
            return defaultValue;
        }

        public override void FillEntities(EntityChoiceTreeViewControl control)
        {
        }
    }

    public class SharePointTests
    {
        [Fact]
        public void VirtualPagePathsParseAndVirtualPagesBuildTheirText()
        {
            CustomerProject project = new CustomerProject();
            VirtualPagePath path = new VirtualPagePath();
            path.PageType = VirtualPageType.GridColumnsEdit;
            string virtualPath = path.BuildVirtualPath(project);
            Assert.Equal("/_layouts/_cfvp/Sales/0/0.aspx", virtualPath);
            Assert.True(VirtualPagePath.IsVirtualPathHandled(project, virtualPath));

            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, "http://site" + virtualPath, "s=x"), new HttpResponse(new StringWriter()));
            try
            {
                Assert.Equal(VirtualPageType.GridColumnsEdit, VirtualPagePath.ParseVirtualPath(virtualPath, HttpContext.Current.Request.RawUrl).PageType);
                string text;
                using (StreamReader reader = new StreamReader(new VirtualPageFile(project, virtualPath).Open()))
                {
                    text = reader.ReadToEnd();
                }
                Assert.True(text.Contains("MasterPageFile=\"~/_layouts/dialog.master\""), text);
                Assert.Contains("<cf:GridColumnsEditControl", text);
            }
            finally
            {
                HttpContext.Current = null;
            }
            Assert.Equal("Customer", project.GetEntity(typeof(Customer).FullName).Name);
        }
    }
}
