/*
 * Tests SharePoint-side runtime pieces: virtual page paths and the page text built for them, group
 * names in the rights dialog and in authorization rules, and the view-state rendering of the
 * binary control. CustomerProject supplies a minimal project description built around the web
 * tests' Customer entity. The two handlers run inside an in-process ASP.NET host, so the code
 * under test sees a real HttpContext and, for rights, an SPContext set up by the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.UI;
using Microsoft.SharePoint;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>A project as generated code describes it: one entity (the web tests' Customer), no renderers.</summary>
    public class CustomerProject : GalreToProjectDescriptor
    {
        /// <summary>
        /// Customer is keyed by "Id" and has a single Text property "Name"; the culture list holds
        /// only en-US.
        /// </summary>
        public CustomerProject() : base(
            new[] { new GalreToEntityDescriptor(typeof(Customer), typeof(CustomerCollection), "customer", EntityOptions.None, new[] { "Id" },
                new[] { new GalreToPropertyDescriptor(UIType.Text, "Name", "name", PropertyOptions.None, typeof(string)) }, null, null, null) },
            new GalreToEnumerationDescriptor[0], new GalreToRendererDescriptor[0], new[] { CultureInfo.GetCultureInfo("en-US") })
        {
        }

        /// <summary>
        /// DefaultStoreName "Sales" is the store segment expected in virtual paths such as
        /// /_layouts/_cfvp/Sales/0/0.aspx.
        /// </summary>
        public override string MethodsPagePrefix { get { return "M"; } }
        public override string BlobHandlerPath { get { return "blobhandler.ashx"; } }
        public override string DefaultNamespace { get { return "Sales"; } }
        public override string WebPartsNamespace { get { return "Sales.Web.WebParts"; } }
        public override string DefaultStoreName { get { return "Sales"; } }

        /// <summary>
        /// Returning the default text unchanged keeps every resource lookup culture-independent.
        /// </summary>
        public override string GetResourceString(CultureInfo culture, string name, string defaultValue, object[] args)
        {
            return defaultValue;
        }

        public override void FillEntities(EntityChoiceTreeViewControl control)
        {
        }
    }

    /// <summary>Writes the text of the virtual page named by the "p" query value.</summary>
    public class VirtualPageTextHandler : IHttpHandler
    {
        /// <summary>
        /// Not reusable, so each request gets a new handler.
        /// </summary>
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            // The virtual page path comes URL-encoded in "p", and ASP.NET decodes the query string
            // before it is read here.
            using (StreamReader reader = new StreamReader(new VirtualPageFile(new CustomerProject(), context.Request.QueryString["p"]).Open()))
            {
                context.Response.Write(reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// On a site with the group "R&amp;D" (described "Research"), writes the group as the rights dialog lists it, the
    /// name cut back from that, and the roles of a rule for the group left by RemoveUnknownRoles, one a line.
    /// </summary>
    public class RightsHandler : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            // The group must be in the site's root web and that web must be the current context
            // before the authorization calls below run.
            SPSite site = new SPSite("http://localhost/");
            SPGroup group = new SPGroup();
            group.Name = "R&D";
            group.Description = "Research";
            site.RootWeb.Groups.Add(group);
            SPContext.Current = new SPContext(site, site.RootWeb);

            // Each role is written twice: as the dialog lists it, then as NormalizeRoleName
            // returns it.
            foreach (string role in EntityPartAuthorization.GetAllRoles())
            {
                context.Response.Write(role + "\n" + EntityPartAuthorization.NormalizeRoleName(role) + "\n");
            }

            EntityPartRoleAccess rule = new EntityPartRoleAccess();
            rule.RoleName = "R&D";
            rule.Read = EntityPartAccess.Allow;
            // Merge takes a dictionary keyed by role name; here it has the single rule for "R&D".
            EntityPartAuthorization auth = EntityPartAuthorization.Merge(null, new Dictionary<string, EntityPartRoleAccess> { { rule.RoleName, rule } });
            // A rule survives this call only when its role matches a group on the current site, so
            // printing "R&D" afterwards shows that the group was found by name.
            auth.RemoveUnknownRoles();
            foreach (EntityPartRoleAccess access in auth.Accesses)
            {
                context.Response.Write(access.RoleName + "\n");
            }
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
            // In this path, GridColumnsEdit contributes 0 and the store name contributes "Sales".
            Assert.Equal("/_layouts/_cfvp/Sales/0/0.aspx", virtualPath);
            Assert.True(VirtualPagePath.IsVirtualPathHandled(project, virtualPath));
            // The segment 2 parses to EntityShow, and the extra URL carries the entity key in
            // "ek".
            Assert.Equal(VirtualPageType.EntityShow, VirtualPagePath.ParseVirtualPath("/_layouts/_cfvp/Sales/2/0.aspx", "/x.aspx?ek=1").PageType);
            Assert.Equal("Customer", project.GetEntity(typeof(Customer).FullName).Name);

            AspNetHost host = AspNetHost.Create("<system.web><httpHandlers><add verb=\"*\" path=\"page.ashx\" type=\"GalreTo.Tests.Web.VirtualPageTextHandler, GalreTo.Tests\"/></httpHandlers></system.web>");
            // Sends the virtual path built above and gets back the page text generated for it.
            string text = host.Send("GET", "page.ashx", "p=" + HttpUtility.UrlEncode(virtualPath), null).Text;
            Assert.True(text.Contains("MasterPageFile=\"~/_layouts/dialog.master\""), text);
            Assert.Contains("<cf:GridColumnsEditControl", text);

        }

        [Fact]
        public void RightsKeepTheRuleOfAGroupWithADescription()
        {
            AspNetHost host = AspNetHost.Create("<system.web><httpHandlers><add verb=\"*\" path=\"rights.ashx\" type=\"GalreTo.Tests.Web.RightsHandler, GalreTo.Tests\"/></httpHandlers></system.web>");
            string text = host.Send("GET", "rights.ashx", null, null).Text;
            // The expected reply is the encoded name with the description in a grey span, then
            // "R&D" recovered from that, then "R&D" as the kept rule's role.
            Assert.Equal("R&amp;D<br/><span style=\"color:#B2B2B2;\">Research</span>\nR&D\nR&D\n", text);
        }

        // A value kept in view state (StoreValueInViewState) is rendered too.
        [Fact]
        public void BinaryControlRendersAValueKeptInViewState()
        {
            BinaryControl control = new BinaryControl();
            control.StoreValueInViewState = true;
            control.Value = new byte[] { 10, 11 };
            using (StringWriter text = new StringWriter())
            {
                control.RenderControl(new System.Web.UI.HtmlTextWriter(text));
                // The two bytes 10 and 11 appear as the hexadecimal text 0x0A0B.
                Assert.Contains("0x0A0B", text.ToString());
            }
        }
    }
}
