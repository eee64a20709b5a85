/*
 * Checks several small web runtime helpers, one per test. It covers guessing form command types
 * from command names and ordering Accept-Language cultures by quality with their parents. It also
 * covers round-tripping a virtual control path with its form key, keeping query values in
 * UrlHelper, and keeping arrays through view state decoding and WebDataCollection serialization.
 */
using System;
using System.Collections;
using System.Web.UI;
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
            // A name that only starts with an action word still maps to its command, while an
            // unknown word or a null name gives None without throwing.
            Assert.Equal(CommandType.Update, FormControl.ToCommandType("EditCustomer"));
            Assert.Equal(CommandType.None, FormControl.ToCommandType("Refresh"));
            Assert.Equal(CommandType.None, FormControl.ToCommandType(null));
        }

        [Fact]
        public void AcceptLanguageCulturesComeBestFirstWithTheirParents()
        {
            // Quality values give fr-CA 1 (no q means 1), en 0.8 and de 0.5. The unknown xx-nope
            // does not appear in the result.
            QualifiedCultureInfoCollection cultures = QualifiedCultureInfo.ParseAcceptLanguageHeader("de;q=0.5, fr-CA, xx-nope, en;q=0.8");
            // Adds each culture's parent right after it, so fr follows fr-CA. The neutral en and
            // de bring no further entry, which gives the four names asserted.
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
            // The key holds '|', '$', '/' and a space; the virtual path must carry all of them and
            // give the key back unchanged when parsed.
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

        // Dots stand for a token only in the path; query values keep theirs, and a value's escaping survives a relative move.
        [Fact]
        public void UrlHelperKeepsQueryValuesAsGiven()
        {
            Assert.Equal("page.aspx?v=1.5", new UrlHelper("page.aspx?v=1.5").ToString(false));
            Assert.Equal("http://host/dir/q.aspx?a=x%26y&b=2", new UrlHelper("http://host/dir/p.aspx?a=x%26y").MakeRelative("q.aspx?b=2").ToString(false));
        }

        [Fact]
        public void ArraysSurviveViewStateDecodingAndContextData()
        {
            // Array elements are named after their types, with "[]" escaped under XmlConvert rules
            // as _x005B__x005D_. Byte arrays are written as hex, so 1 and 255 become 01FF.
            Assert.Equal("<ViewState><Pair><Object_x005B__x005D_><String>a</String></Object_x005B__x005D_><Byte_x005B__x005D_>01FF</Byte_x005B__x005D_></Pair></ViewState>",
                ViewStateCodec.Decode(ViewStateCodec.Encode(new Pair(new object[] { "a" }, new byte[] { 1, 255 }))).OuterXml);

            WebDataCollection datas = new WebDataCollection();
            // A jagged int array and an array of ArrayList check that nested arrays come back with
            // their element values after Serialize and Deserialize.
            datas.Add("rows", new int[][] { new[] { 1, 2 }, new[] { 3 } });
            datas.Add("lists", new ArrayList[] { new ArrayList { "a" } });
            WebDataCollection back = WebDataCollection.Deserialize(datas.Serialize());
            Array rows = (Array)back["rows"].Value;
            Assert.Equal(new[] { 1, 2 }, (int[])rows.GetValue(0));
            Assert.Equal(new[] { 3 }, (int[])rows.GetValue(1));
            Assert.Equal(new object[] { "a" }, ((ArrayList)((Array)back["lists"].Value).GetValue(0)).ToArray());
        }
    }
}
