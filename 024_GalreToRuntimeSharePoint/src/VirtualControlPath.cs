/*
 * Turns a form control's settings into a virtual path and back. BuildVirtualPath writes the
 * project namespace, control type, renderer type, language, options and an encoded form key as
 * slash-separated segments, and ParseVirtualPath reads them back from the same positions.
 * IsVirtualPathHandled tests the prefix first, so only paths of this project reach the parser.
 * Numbers are written and parsed with the invariant culture, so a path built under one culture
 * parses under another.
 */
using System;
using GalreTo.Runtime.UI;
using System.Globalization;
using System.IO;
using System.Text;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// The virtual path of a form control (an .ascx built by <see cref="GalreToFormDescriptor.BuildForm"/>): control type,
    /// renderer type, language, options and form key, as "/_layouts/_cfvc/N/1/13/1033/0/key.ascx".
    /// </summary>
    public class VirtualControlPath
    {
        private const string VirtualControlPrefix = "/_layouts/_cfvc/";

        public VirtualControlPath(RendererType rendererType, int lcid, VirtualControlType controlType)
        {
            RendererType = rendererType;
            Lcid = lcid;
            ControlType = controlType;
        }

        public RendererType RendererType { get; set; }

        public int Lcid { get; set; }

        public VirtualControlType ControlType { get; set; }

        public VirtualControlOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the key of the form: its key, or "storageId$name" for a custom form.
        /// </summary>
        public string FormKey { get; set; }

        public static bool IsVirtualPathHandled(GalreToProjectDescriptor project, string virtualPath)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (virtualPath == null)
                return false;

            // The comparison is ordinal, so it is case-sensitive: a path that differs from the
            // built prefix only in letter case is not handled.
            return virtualPath.StartsWith(VirtualControlPrefix + project.DefaultNamespace + "/", StringComparison.Ordinal);
        }

        public string BuildVirtualPath(GalreToProjectDescriptor project)
        {
            StringBuilder sb = new StringBuilder(VirtualControlPrefix);
            // With no project the namespace segment stays empty, as in "/_layouts/_cfvc//...".
            // Every later segment then stays at the index ParseVirtualPath expects.
            if (project != null)
                sb.Append(project.DefaultNamespace);

            sb.Append('/');
            sb.Append(((int)ControlType).ToString(CultureInfo.InvariantCulture));
            sb.Append('/');
            sb.Append(((int)RendererType).ToString(CultureInfo.InvariantCulture));
            sb.Append('/');
            sb.Append(Lcid.ToString(CultureInfo.InvariantCulture));
            sb.Append('/');
            sb.Append(((int)Options).ToString(CultureInfo.InvariantCulture));
            sb.Append('/');
            sb.Append(EncodeKey(FormKey));
            sb.Append(".ascx");
            return sb.ToString();
        }

        public static VirtualControlPath ParseVirtualPath(string virtualPath)
        {
            if (virtualPath == null)
                throw new ArgumentNullException("virtualPath");

            // "/_layouts/_cfvc/N/1/13/1033/0/key.ascx" splits into "", "_layouts", "_cfvc", "N", then the values.
            string[] parts = virtualPath.Split('/');
            // The constructor takes the renderer, the language and then the control type, so these
            // indexes are not in path order.
            VirtualControlPath path = new VirtualControlPath(
                (RendererType)int.Parse(parts[5], CultureInfo.InvariantCulture),
                int.Parse(parts[6], CultureInfo.InvariantCulture),
                (VirtualControlType)int.Parse(parts[4], CultureInfo.InvariantCulture));
            path.Options = (VirtualControlOptions)int.Parse(parts[7], CultureInfo.InvariantCulture);
            // GetFileNameWithoutExtension strips ".ascx" before the key is decoded.
            path.FormKey = DecodeKey(Path.GetFileNameWithoutExtension(parts[8]));
            return path;
        }

        // Form keys may hold any character: they travel as URL-safe base64.
        private static string EncodeKey(string key)
        {
            // A lone "_" never matches an encoded key, because a single byte already encodes to
            // two base64 characters. This means an empty key comes back as null, not as "".
            if (string.IsNullOrEmpty(key))
                return "_";

            // Base64 can contain '/', which would add a path segment and shift ParseVirtualPath's
            // indexes, so it becomes '_'. Also, '+' becomes '-' and trailing '=' is dropped, and
            // DecodeKey reverses each step. Example: "ab" is bytes 61 62, whose base64 "YWI=" is
            // sent as "YWI".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string DecodeKey(string text)
        {
            if (text == "_")
                return null;

            string base64 = text.Replace('-', '+').Replace('_', '/');
            // Restores the padding to a multiple of four. "YWI" has length 3, so (4 - 3) % 4 = 1
            // '=' is added, giving "YWI="; a length that is already a multiple of four gets (4 -
            // 0) % 4 = 0.
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        public override string ToString()
        {
            return BuildVirtualPath(null);
        }
    }
}
