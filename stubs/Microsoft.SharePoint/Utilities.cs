// Stand-in for Microsoft.SharePoint.dll (namespaces Microsoft.SharePoint.Utilities, .Administration, .Security).
using System;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        public static string NoEncode(string str)
        {
            return str;
        }

        /// <summary>Encodes a text for a single- or double-quoted ECMAScript string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null)
                return null;

            StringBuilder sb = new StringBuilder(scriptLiteralToEncode.Length);
            foreach (char c in scriptLiteralToEncode)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < ' ' || c == '<' || c == '>' || c == '&')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole
    {
        Invalid,
        WebFrontEnd,
        Application,
        SingleServer,
    }

    public class SPServer
    {
        public static SPServerRole LocalServerRole
        {
            get { return SPServerRole.SingleServer; }
        }
    }

    public class SPFarm
    {
        private static readonly SPFarm _local = new SPFarm();

        public static SPFarm Local
        {
            get { return _local; }
        }

        public Version BuildVersion
        {
            // The stub assembly's own version, not the build number of a SharePoint farm.
            get { return typeof(SPFarm).Assembly.GetName().Version; }
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        public SharePointPermissionAttribute(SecurityAction action) : base(action)
        {
        }

        public bool ObjectModel { get; set; }
        public bool Impersonate { get; set; }
        public bool UnsafeSaveOnGet { get; set; }

        /// <summary>
        /// ObjectModel, Impersonate and UnsafeSaveOnGet are ignored and an unrestricted
        /// SecurityPermission comes back, where SharePoint builds a SharePointPermission from those
        /// flags.
        /// </summary>
        public override IPermission CreatePermission()
        {
            return new SecurityPermission(PermissionState.Unrestricted);
        }
    }
}
