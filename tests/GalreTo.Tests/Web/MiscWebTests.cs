using GalreTo.Runtime.SharePoint;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using Xunit;

namespace GalreTo.Tests.Web
{
    public class MiscWebTests
    {
        [Fact]
        public void FormCommandTypesAreGuessedFromTheirNames()
        {
            Assert.Equal(CommandType.Delete, FormControl.ToCommandType("Delete"));
            Assert.Equal(CommandType.Update, FormControl.ToCommandType("EditCustomer"));
            Assert.Equal(CommandType.None, FormControl.ToCommandType("Refresh"));
            Assert.Equal(CommandType.None, FormControl.ToCommandType(null));
        }

        [Fact]
        public void AcceptLanguageCulturesComeBestFirstWithTheirParents()
        {
            QualifiedCultureInfoCollection cultures = QualifiedCultureInfo.ParseAcceptLanguageHeader("de;q=0.5, fr-CA, xx-nope, en;q=0.8");
            cultures.ExpandToParents();
            string[] names = new string[cultures.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = cultures[i].Culture.Name;
            }
            Assert.Equal(new[] { "fr-CA", "fr", "en", "de" }, names);
        }

        [Fact]
        public void VirtualControlPathsRoundTripTheirFormKey()
        {
            VirtualControlPath path = new VirtualControlPath(RendererType.Edit, 1036, VirtualControlType.MethodForm);
            path.Options = VirtualControlOptions.FormButtonBottom;
            path.FormKey = "{B3}|/sites/a.aspx$Custom form";
            string virtualPath = path.BuildVirtualPath(new CustomerProject());
            Assert.True(VirtualControlPath.IsVirtualPathHandled(new CustomerProject(), virtualPath));

            VirtualControlPath parsed = VirtualControlPath.ParseVirtualPath(virtualPath);
            Assert.Equal(RendererType.Edit, parsed.RendererType);
            Assert.Equal(1036, parsed.Lcid);
            Assert.Equal(VirtualControlType.MethodForm, parsed.ControlType);
            Assert.Equal(VirtualControlOptions.FormButtonBottom, parsed.Options);
            Assert.Equal(path.FormKey, parsed.FormKey);
        }
    }
}
