/*
 * Serves entity blobs and captcha images through the runtime's blob HTTP handler inside an
 * in-process ASP.NET site. MemoryBlob always yields the same bytes, and MemoryBlobHandler returns
 * it for any requested entity, so a served body can be compared byte for byte. The tests build
 * handler URLs with the handler's own helpers, or take them from a rendered page. Each URL's query
 * is sent to HandlerPath, and the reply's status, content type and bytes are checked.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Web.UI;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Web.Utilities;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>A blob held in memory: the stored bytes of one entity property.</summary>
    public class MemoryBlob : BinaryLargeObject
    {
        /// <summary>
        /// The fixed body that every served blob must equal; its ASCII text is 12 bytes long.
        /// </summary>
        public static readonly byte[] Content = Encoding.ASCII.GetBytes("stored bytes");

        public MemoryBlob(GalreToContext context) : base(context, null)
        {
        }

        public override void Load(GalreToContext context, Stream outputStream)
        {
            outputStream.Write(Content, 0, Content.Length);
            // The recorded size matches the count just written: 12 for this content.
            SetSize(Content.Length);
        }
    }

    /// <summary>The site's blob handler: no cache, every blob is a <see cref="MemoryBlob"/>.</summary>
    public class MemoryBlobHandler : BinaryLargeObjectHttpHandler
    {
        public override GalreToContext GalreToContext
        {
            get
            {
                GalreToContext context = GalreToContext.Get("web-tests");
                // Caching is switched off each time the context is read, so the handler has no
                // cached copy to serve for these requests.
                context.Configuration.BinaryServices.IsCacheEnabled = false;
                return context;
            }
        }

        /// <summary>
        /// Ignores the property name and key values, so any entity, property or identifier gets the
        /// same blob.
        /// </summary>
        public override BinaryLargeObject LoadBinaryLargeObject(HttpContext context, string propertyName, object[] identifiersValues)
        {
            return new MemoryBlob(GalreToContext);
        }
    }

    public class BlobHandlerTests
    {
        [Fact]
        public void HandlerServesTheBytesOfTheUrlBuildUrlMakesAndAnImageForNotFound()
        {
            // The content type passed here is the one the served reply's Content-Type header must
            // begin with below.
            string url = BinaryLargeObjectHttpHandler.BuildUrl(null, BinaryLargeObjectUrlType.Download, "Sales.Customer", "Photo", null, null, null, "text/plain", null, -1, -1, 0, 42);
            // The URL is parsed back so that its parameters can be read by name.
            EditableUri uri = new EditableUri(url, UriKind.Relative);
            Assert.StartsWith(BinaryLargeObjectHttpHandler.HandlerPath + "?", url);
            Assert.Equal("Sales.Customer", uri.Parameters.GetValue<string>(BinaryLargeObjectHttpHandler.EntityNameParameterName, null));
            // If the parameter were missing, the call would return the default Inline, so getting
            // Download back shows BuildUrl wrote it.
            Assert.Equal(BinaryLargeObjectUrlType.Download, uri.Parameters.GetValue(BinaryLargeObjectHttpHandler.UrlTypeParameterName, BinaryLargeObjectUrlType.Inline));

            // Registers the test handler for every verb at HandlerPath; the type loads from the
            // copy of GalreTo.Tests in the site's bin folder.
            AspNetHost host = AspNetHost.Create("<system.web><httpHandlers><add verb=\"*\" path=\"" + BinaryLargeObjectHttpHandler.HandlerPath + "\" type=\"GalreTo.Tests.Web.MemoryBlobHandler, GalreTo.Tests\"/></httpHandlers></system.web>");
            // Send takes the query without its '?', so only the text after the first '?' is
            // passed.
            AspNetHost.Reply blob = host.Send("GET", BinaryLargeObjectHttpHandler.HandlerPath, url.Substring(url.IndexOf('?') + 1), null);
            // The reply text is used as the failure message, so a failed request shows the page's
            // error output.
            Assert.True(blob.Status == 200, blob.Text);
            Assert.StartsWith("text/plain", blob.Headers["Content-Type"]);
            Assert.Equal(MemoryBlob.Content, blob.Bytes);

            // The not-found URL needs no entity; the handler answers it with an image, so the
            // checks are only that the content type starts with "image/" and the body is not
            // empty.
            string notFound = BinaryLargeObjectHttpHandler.BuildNotFoundUrl(null);
            AspNetHost.Reply image = host.Send("GET", BinaryLargeObjectHttpHandler.HandlerPath, notFound.Substring(notFound.IndexOf('?') + 1), null);
            Assert.StartsWith("image/", image.Headers["Content-Type"]);
            Assert.True(image.Bytes.Length > 0);
        }

        // The encrypted text rides in the image URL; every URL the control renders comes back as a JPEG of its text.
        [Fact]
        public void CaptchaImageIsDrawnForEveryTextTheControlRenders()
        {
            StringBuilder page = new StringBuilder("<%@ Page Language=\"C#\" %><%@ Register Assembly=\"GalreTo.Runtime.Web\" Namespace=\"GalreTo.Runtime.Web.UI.WebControls\" TagPrefix=\"cf\" %><html><body>");
            // Sixteen controls with distinct texts, AB0cd through AB15cd, so every image URL
            // carries different text.
            for (int i = 0; i < 16; i++)
            {
                page.Append("<cf:CaptchaControl runat=\"server\" Width=\"120\" Height=\"40\" Text=\"AB" + i + "cd\" />");
            }
            page.Append("</body></html>");
            AspNetHost host = AspNetHost.Create("<system.web><httpHandlers><add verb=\"*\" path=\"" + BinaryLargeObjectHttpHandler.HandlerPath + "\" type=\"GalreTo.Tests.Web.MemoryBlobHandler, GalreTo.Tests\"/></httpHandlers></system.web>", "captcha.aspx", page.ToString());
            AspNetHost.Reply reply = host.Send("GET", "captcha.aspx", "", null);
            Assert.True(reply.Status == 200, reply.Text);

            // Splitting on src=" gives the text before the first match plus one part per match: 16
            // images give 17 parts, as long as the page has no other src attributes.
            string[] parts = reply.Text.Split(new[] { "src=\"" }, StringSplitOptions.None);
            Assert.Equal(17, parts.Length);
            for (int i = 1; i < parts.Length; i++)
            {
                // Attribute values are HTML-encoded (for example &amp; between query parameters),
                // so the URL is decoded before its query is taken.
                string url = HttpUtility.HtmlDecode(parts[i].Substring(0, parts[i].IndexOf('"')));
                AspNetHost.Reply image = host.Send("GET", BinaryLargeObjectHttpHandler.HandlerPath, url.Substring(url.IndexOf('?') + 1), null);
                // A JPEG file begins with the bytes FF D8, so these two bytes and a longer body
                // show that an image was actually drawn.
                Assert.True(image.Status == 200 && image.Bytes.Length > 2 && image.Bytes[0] == 0xFF && image.Bytes[1] == 0xD8, url + ": " + image.Text);
            }
        }
    }
}
